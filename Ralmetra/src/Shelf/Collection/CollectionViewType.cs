/*
 * Lists the modes of a collection view: details, trash or selection.
 */
namespace Ralmetra.Shelf.Collection
{
    public enum CollectionViewType
    {
        Details,
        Trash,
        Select
    }
}
