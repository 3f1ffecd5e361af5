/*
 * Catalogue item states use negative values, AVAILABLE -1 and ORDERED -2.
 */
namespace Ralmetra.Reader.Db.Documents
{
    public enum CatalogueItemState
    {
        AVAILABLE = -1,
        ORDERED = -2
    }
}
