/*
 * Fixed set of sort choices, each pairing an ItemSortOrder value, stored as its integer id, with a
 * name string passed to AbstractViewInfo. Instances are created once as static fields and handed
 * out by the public properties, byId and Get, so the same order yields the same object. byId
 * accepts nine orders and throws on the rest, while Get covers every order it has a case for and
 * falls back to the no-sort instance. SortOrder turns the stored id back into the enum.
 */
using System;

namespace Ralmetra.Reader.Db.Configuration
{
    public class ViewSortInfo : AbstractViewInfo
    {
        /// <summary>
        /// Casts the integer to ItemSortOrder and returns the shared instance; the ascending read,
        /// rating and download orders, SHELF_DATE_ADDED_DESC and NO_SORT have no case here and
        /// raise an exception.
        /// </summary>
        public static ViewSortInfo byId(int id)
        {
            switch ((ItemSortOrder)id)
            {

                case ItemSortOrder.AUTHOR_ASC:
                    return Author;
                case ItemSortOrder.AUTHOR_DESC:
                    return authorDesc;
                case ItemSortOrder.NAME_ASC:
                    return Title;
                case ItemSortOrder.NAME_DESC:
                    return titleDesc;
                case ItemSortOrder.DATE_DOWNLOAD_DESC:
                    return DownloadDate;
                case ItemSortOrder.DATE_PUBLISH_DESC:
                    return PublishDate;
                case ItemSortOrder.DATE_PUBLISH_ASC:
                    return datePublish;
                case ItemSortOrder.DATE_READ_DESC:
                    return ReadDate;
                case ItemSortOrder.USER_RATING_DESC:
                    return Rating;

                default: throw new Exception("Unsupported sort mode " + id);
            }
        }

        private static ViewSortInfo author_asc = new ViewSortInfo((int)ItemSortOrder.AUTHOR_ASC, "sort_author");

        public static ViewSortInfo Author
        {
            get { return author_asc; }
        }


        private static ViewSortInfo authorDesc = new ViewSortInfo((int)ItemSortOrder.AUTHOR_DESC, "sort_author descending");

        private static ViewSortInfo title_asc = new ViewSortInfo((int)ItemSortOrder.NAME_ASC, "sort_title");

        public static ViewSortInfo Title
        {
            get { return title_asc; }
        }

        private static ViewSortInfo titleDesc = new ViewSortInfo((int)ItemSortOrder.NAME_DESC, "sort_title desceding");

        private static ViewSortInfo dateRead_asc = new ViewSortInfo((int)ItemSortOrder.DATE_READ_ASC, "sort_date_read");

        private static ViewSortInfo dateRead_desc = new ViewSortInfo((int)ItemSortOrder.DATE_READ_DESC, "sort_date_read");

        public static ViewSortInfo ReadDate
        {
            get { return dateRead_desc; }
        }

        private static ViewSortInfo rating_desc = new ViewSortInfo((int)ItemSortOrder.USER_RATING_DESC, "sort_rating");

        public static ViewSortInfo Rating
        {
            get { return rating_desc; }
        }

        private static ViewSortInfo datePublishDesc = new ViewSortInfo((int)ItemSortOrder.DATE_PUBLISH_DESC, "sort_date_published");

        /// <summary>
        /// The property reads its field at call time, so declaring dateDownloadDesc further down is
        /// harmless: all static field initializers have run before any static property of the class
        /// can be read.
        /// </summary>
        public static ViewSortInfo DownloadDate
        {
            get { return dateDownloadDesc; }
        }

        public static ViewSortInfo PublishDate
        {
            get { return datePublishDesc; }
        }

        private static ViewSortInfo datePublish = new ViewSortInfo((int)ItemSortOrder.DATE_PUBLISH_ASC, "sort_date_published ascending");

        private static ViewSortInfo dateDownloadDesc = new ViewSortInfo((int)ItemSortOrder.DATE_DOWNLOAD_DESC, "sort_date_downloaded");

        private static ViewSortInfo dateDownload = new ViewSortInfo((int)ItemSortOrder.DATE_DOWNLOAD_ASC, "sort_date_downloaded ascending");

        private static ViewSortInfo rating_asc = new ViewSortInfo((int)ItemSortOrder.USER_RATING_ASC, "sort_rating");

        private static ViewSortInfo dateDownload_desc = new ViewSortInfo((int)ItemSortOrder.DATE_DOWNLOAD_DESC, "sort_date_downloaded");

        private static ViewSortInfo byKind = new ViewSortInfo((int)ItemSortOrder.SHELF_DATE_ADDED_DESC, "sort_kind");

        public static ViewSortInfo ByKind
        {
            get { return byKind; }
        }

        private static ViewSortInfo none = new ViewSortInfo((int)ItemSortOrder.NO_SORT, "sort_none");

        /// <summary>
        /// Internal, so new choices can only be made inside this assembly; the name goes to the
        /// base constructor as given.
        /// </summary>
        internal ViewSortInfo(int id, string name)
            : base(id, name)
        { }

        /// <summary>
        /// Returns a new array on each read holding six choices, one per sort field, in a fixed
        /// order; the descending author and title orders and the by-kind order are not included.
        /// </summary>
        public static ViewSortInfo[] All
        {
            get
            {
                return new ViewSortInfo[] {
                Author , 
                Title, 
                ReadDate,
                    DownloadDate
                    , PublishDate
                    , Rating
            };
            }
        }


        /// <summary>
        /// Unlike byId this never throws: NO_SORT and any order without a case map to the instance
        /// built with NO_SORT. For example, Get(ItemSortOrder.DATE_READ_ASC) returns the ascending
        /// read-date instance, which byId would reject.
        /// </summary>
        public static ViewSortInfo Get(ItemSortOrder sort)
        {

            switch (sort)
            {
                case ItemSortOrder.AUTHOR_ASC:
                    return author_asc;
                case ItemSortOrder.AUTHOR_DESC:
                    return authorDesc;
                case ItemSortOrder.DATE_READ_ASC:
                    return dateRead_asc;
                case ItemSortOrder.DATE_READ_DESC:
                    return dateRead_desc;
                case ItemSortOrder.NAME_ASC:
                    return title_asc;
                case ItemSortOrder.NAME_DESC:
                    return titleDesc;
                case ItemSortOrder.USER_RATING_ASC:
                    return rating_asc;
                case ItemSortOrder.USER_RATING_DESC:
                    return rating_desc;
                case ItemSortOrder.DATE_DOWNLOAD_ASC:
                    return dateDownload;
                case ItemSortOrder.DATE_DOWNLOAD_DESC:
                    return dateDownloadDesc;
                case ItemSortOrder.DATE_PUBLISH_ASC:
                    return datePublish;
                case ItemSortOrder.DATE_PUBLISH_DESC:
                    return datePublishDesc;
                case ItemSortOrder.SHELF_DATE_ADDED_DESC:
                    return byKind;
                default:
                    return none;
            }

        }

        /// <summary>
        /// Casts the stored id back, so Get(order).SortOrder equals order for every order Get
        /// handles by name, and NO_SORT for the rest.
        /// </summary>
        public ItemSortOrder SortOrder
        {
            get { return (ItemSortOrder)Id; }
        }
    }
}
