/*
 * Three byte-backed view kinds numbered one to three; default zero matches none.
 */
namespace Ralmetra.ViewModel
{
    public enum ViewType : byte
    {
        Basic = 1,
        Search = 2,
        Category = 3
    }
}
