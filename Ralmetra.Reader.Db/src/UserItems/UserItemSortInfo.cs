/*
 * Describes the sort modes offered for user items, each pairing a UserItemSortOrder with a name
 * key. Three shared instances cover title, creation date and name sorting. Get folds ascending and
 * descending orders onto these instances, byId accepts only their exact stored orders, and
 * equality compares SortOrder alone.
 */
using System;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
namespace Ralmetra.Reader.Db.UserItems
{


    public class UserItemSortInfo
    {

        #region singletons
        static UserItemSortInfo name = new UserItemSortInfo() { SortOrder = UserItemSortOrder.NAME_ASC, Name = "sort_note_name" };
        static UserItemSortInfo book = new UserItemSortInfo() { SortOrder = UserItemSortOrder.BOOK_TITLE_ASC, Name = "sort_note_book" };
        static UserItemSortInfo date = new UserItemSortInfo() { SortOrder = UserItemSortOrder.DATE_CREATED_DESC, Name = "sort_note_date" };

        public static UserItemSortInfo ByName { get { return name; } }
        public static UserItemSortInfo ByBookTitle { get { return book; } }
        public static UserItemSortInfo ByCreationDate { get { return date; } }

        /// <summary>
        /// Both directions map to the same shared instance, so Get(BOOK_TITLE_DESC) returns the
        /// title entry whose SortOrder is BOOK_TITLE_ASC. Any other order, including NONE, gets a
        /// fresh unnamed instance with SortOrder NONE.
        /// </summary>
        internal static UserItemSortInfo Get(UserItemSortOrder so)
        {
            switch (so)
            {
                case UserItemSortOrder.BOOK_TITLE_ASC:
                case UserItemSortOrder.BOOK_TITLE_DESC:
                    return book;
                case UserItemSortOrder.DATE_CREATED_ASC:
                case UserItemSortOrder.DATE_CREATED_DESC:
                    return date;                
                case UserItemSortOrder.NAME_ASC:
                case UserItemSortOrder.NAME_DESC:
                    return name;
                default:
                    return new UserItemSortInfo() { SortOrder = UserItemSortOrder.NONE };
            }
        }

        /// <summary>
        /// Casts the raw int to UserItemSortOrder and matches only the three stored orders; for
        /// example, the value of NAME_DESC falls through to default and throws.
        /// </summary>
        public static UserItemSortInfo byId(int id)
        {

            switch ((UserItemSortOrder)id)
            {
                case UserItemSortOrder.BOOK_TITLE_ASC:
                    return book;
                case UserItemSortOrder.DATE_CREATED_DESC:
                    return date;
                case UserItemSortOrder.NAME_ASC:
                    return name;
                default:
                    throw new Exception("Unsupported note sort mode " + id);
            }            
        }

        #endregion

        /// <summary>
        /// This setter is public, so changing SortOrder on ByName, ByBookTitle or ByCreationDate
        /// changes the shared instance for every caller.
        /// </summary>
        public UserItemSortOrder SortOrder { get; set; }
        public String Name { get; internal set; }

        #region overrides object
        public override bool Equals(object obj)
        {
            var info = obj as UserItemSortInfo;
            if (info == null)
                return false;

            return info.SortOrder == this.SortOrder;
        }

        /// <summary>
        /// Hashes by the enum's integer value, which stays consistent with Equals comparing only
        /// SortOrder.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)this.SortOrder;
        }
        #endregion
    }
}
