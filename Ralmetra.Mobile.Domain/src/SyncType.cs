/*
 * Names the sync scopes: everything, shelves and trash, ratings, publication metadata, text
 * fragments.
 */
namespace Ralmetra.Mobile.Domain
{
    public enum SyncType
    {
        All,
        ShelvesAndTrash,
        Ratings,
        PublicationsMeta,
        TextFragments
    }
}
