/*
 * Catalogue filter choosing all formats, ebooks, audiobooks or synchrobooks.
 */
namespace Ralmetra.Mobile.Common
{
    public enum CatalogueFormatFilter
    {
        All,
        Ebooks,
        Audiobooks,
        Synchrobooks
    }
}
