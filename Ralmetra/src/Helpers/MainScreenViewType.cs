/*
 * Four byte-backed main screen views, numbered one to four.
 */
namespace Ralmetra.Helpers
{
    public enum MainScreenViewType : byte
    {
        Abonament = 1,
        Statistics = 2,
        Today = 3,
        Books = 4
    }
}
