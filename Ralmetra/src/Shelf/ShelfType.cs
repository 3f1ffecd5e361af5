/*
 * Selects whether the shelf shows books or collections.
 */
namespace Ralmetra.Shelf
{
    public enum ShelfType
    {
        Books,
        Collections
    }
}
