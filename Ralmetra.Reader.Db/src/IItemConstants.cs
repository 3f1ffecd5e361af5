using System;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents diffrent types of content managed by Ralmetra.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// The book.
        /// </summary>
        Book = 2,

        /// <summary>
        /// The paper.
        /// </summary>
        Paper = 3,

        /// <summary>
        /// The application.
        /// </summary>
        Application = 1,

        /// <summary>
        /// Values are stored, so existing numbers must not change. Declaration order does not
        /// matter, only the values.
        /// </summary>
        PaperIssues = 4
    };

    /// <summary>
    /// Represents different sorting orders to use when quering databse for documents lists.
    /// </summary>
    [Flags]
    public enum ItemSortOrder
    {
        /// <summary>
        /// No sorting, let database choose.
        /// </summary>
        NONE = 0,
        NO_SORT = NONE,
        LastUse = DATE_READ_DESC,

        /// <summary>
        /// Sorting by name, descending.
        /// </summary>
        NAME_DESC = 1 << 1,

        /// <summary>
        /// Sorting by name, ascending.
        /// </summary>
        NAME_ASC = 1 << 2,

        /// <summary>
        /// Sorting by authers, desc.
        /// </summary>
        AUTHOR_DESC = 1 << 3,

        /// <summary>
        /// Sorting by authors, asc.
        /// </summary>
        AUTHOR_ASC = 1 << 4,

        /// <summary>
        /// Sorting by last read time from current stats.
        /// </summary>
        DATE_READ_DESC = 1 << 5,

        /// <summary>
        /// Sorting by first read time from current stats.
        /// </summary>
        DATE_READ_ASC = 1 << 6,

        /// <summary>
        /// Sorting by number of reads, from current stats.
        /// </summary>
        ACCESS_COUNT_DESC = 1 << 7,

        /// <summary>
        /// Sorting by number of reads from current stats.
        /// </summary>
        ACCESS_COUNT_ASC = 1 << 8,

        /// <summary>
        /// Sorting by editable user rating set using viewer application.
        /// </summary>
        USER_RATING_DESC = 1 << 9,

        /// <summary>
        /// Sorting by editable user rating.
        /// </summary>
        USER_RATING_ASC = 1 << 10,

        /// <summary>
        /// Sorting by download date.
        /// </summary>
        DATE_DOWNLOAD_DESC = 1 << 11,

        /// <summary>
        /// Sorting by download date.
        /// </summary>
        DATE_DOWNLOAD_ASC = 1 << 12,

        /// <summary>
        /// Sorting by sesource publish date.
        /// </summary>
        DATE_PUBLISH_DESC = 1 << 13,

        /// <summary>
        /// Sorting by resource publish date.
        /// </summary>
        DATE_PUBLISH_ASC = 1 << 14,

        /// <summary>
        /// Sorting by authors' editable shelf order in shelf.
        /// </summary>
        SHELF_ORDER_DESC = 1 << 15,

        /// <summary>
        /// Sorting by authors' editable shelf order in shelf.
        /// </summary>
        SHELF_ORDER_ASC = 1 << 16,

        /// <summary>
        /// Sorting by version number (paper issues only).
        /// Use of it in other results in a generic exception.
        /// </summary>
        VERSION_NUMBER_DESC = 1 << 17,

        /// <summary>
        /// Sorting by version number (paper issues only).
        /// Use of it in other results in a generic exception.
        /// </summary>
        VERSION_NUMBER_ASC = 1 << 18,

        /// <summary>
        /// Sorting by date added to shelf (Shelf Date Added).
        /// </summary>
        SHELF_DATE_ADDED_DESC = 1 << 19,

        /// <summary>
        /// Sorting by date added to shelf (Shelf Data added).
        /// </summary>
        SHELF_DATE_ADDED_ASC = 1 << 20,
        /// <summary>
        /// KIND has the same bit, 1 &lt;&lt; 19, as SHELF_DATE_ADDED_DESC, so the two flags cannot
        /// be told apart when tested.
        /// </summary>
        KIND = 1 << 19
    };
}
