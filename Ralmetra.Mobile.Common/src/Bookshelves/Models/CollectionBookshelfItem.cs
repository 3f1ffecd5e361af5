/*
 * Tile model for a collection: a plain settable id, name, count, custom flag and cover URLs, with
 * cover-presence checks and equality that takes the Id into account.
 */
using System;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public class CollectionBookshelfItem : BookshelfItem
    {
        public override BookshelfItemType ItemType
        {
            get
            {
                return BookshelfItemType.Collection;
            }
        }

        /// <summary>
        /// Nullable, so a tile may have no id; Equals then treats two null Ids as equal.
        /// </summary>
        public long? Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }

        public bool IsCustom
        {
            get;
            set;
        }

        public string CoverUrl
        {
            get;
            set;
        }

        public string RemoteCoverUrl
        {
            get;
            set;
        }

        public bool HasCoverUrl => !string.IsNullOrEmpty(CoverUrl);

        public bool HasRemoteCoverUrl => !string.IsNullOrEmpty(RemoteCoverUrl);

        /// <summary>
        /// base.Equals compares the overriding ItemType, so a trash tile and a regular collection
        /// with the same Id and selection compare unequal, because TrashCollection is not
        /// Collection.
        /// </summary>
        public override bool Equals(BookshelfItem other)
        {
            var item = other as CollectionBookshelfItem;

            if (item == null)
            {
                return false;
            }

            return base.Equals(other) && item.Id == Id;
        }

        public override string ToString()
        {
            return string.Format("[CollectionBookshelfItem: ItemType={0}, Id={1}, Name={2}, Count={3}, IsCustom={4}, CoverUrl={5}, HasCoverUrl={6}]", ItemType, Id, Name, Count, IsCustom, CoverUrl, HasCoverUrl);
        }
    }
}
