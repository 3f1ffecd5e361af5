/*
 * Placeholder tile carrying no data of its own; its item type is always AddCollection.
 */
namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public class AddCollectionBookshelfItem : BookshelfItem
    {
        public override BookshelfItemType ItemType
        {
            get
            {
                return BookshelfItemType.AddCollection;
            }
        }
    }
}
