/*
 * Enumerations that classify bookshelf tiles, the shelf's interaction mode (basic, edit, picking),
 * and whether a filter targets books or collections.
 */
namespace Ralmetra.Mobile.Common.Bookshelves
{
    public enum BookshelfItemType
    {
        Book,
        Collection,
        TrashCollection,
        AddCollection,
        AddItem
    }

    public enum BookshelfViewMode
    {
        Basic,
        Edit,
        Picking
    }

    public enum BookshelfItemTypeFilter
    {
        Books,
        Collections
    }
}
