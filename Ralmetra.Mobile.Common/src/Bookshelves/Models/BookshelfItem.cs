/*
 * Abstract base for bookshelf tiles; equality compares only the selection flag and the item type,
 * and subclasses narrow it further by their own ids.
 */
using System;

namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public abstract class BookshelfItem : IEquatable<BookshelfItem>
    {
        public abstract BookshelfItemType ItemType
        {
            get;
        }

        public bool IsSelected
        {
            get;
            set;
        }

        public virtual bool Equals(BookshelfItem other)
        {
            return other.IsSelected == IsSelected && other.ItemType == ItemType;
        }

    }
}
