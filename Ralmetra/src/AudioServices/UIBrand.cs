/*
 * Selects which of four brandings the user interface uses.
 */
namespace Ralmetra.AudioServices
{
    public enum UIBrand
    {
        Default,
        FreeEbooksGov,
        Plus,
        FreeEbooksTalvoZo,
    }
}
