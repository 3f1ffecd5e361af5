/*
 * Placeholder tile carrying no data of its own; its item type is always AddItem.
 */
namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public class AddBookBookshelfItem : BookshelfItem
    {
        public override BookshelfItemType ItemType
        {
            get
            {
                return BookshelfItemType.AddItem;
            }
        }
    }
}
