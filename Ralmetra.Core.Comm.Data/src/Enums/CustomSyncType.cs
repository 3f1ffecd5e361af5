namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>
    /// Type byte of a sync item and of a sync-list request. The upper-case names are the
    /// protocol's; the others are the names the sync code of each client version uses for them.
    /// </summary>
    public enum CustomSyncType : byte
    {
        BOOKMARK = 0,
        QUOTE = 1,
        NOTE = 2,
        BOOK_RATING = 3,
        BOOK_META = 4,
        BOOK_LAST_POS = 5,
        BOOK_TIME_STATS = 6,
        SHELF = 7,
        BOOK_META_RESPONSE = 8,
        SHELF_EXPORT_RESPONSE = 9,
        /// <summary>Bookmarks and quotes together (text fragments).</summary>
        TextItem = 10,
        /// <summary>Every type of one book.</summary>
        All = 11,
        /// <summary>Bit folded into the type byte of an auto-sync request.</summary>
        AutoreSyncFlag = 0x80,

        Bookmark = BOOKMARK,
        Bookmarks = BOOKMARK,
        BookmarkSync = BOOKMARK,
        SyncBookmark = BOOKMARK,
        DocumentLinkedItems = BOOKMARK,
        Quote = QUOTE,
        QuoteSync = QUOTE,
        SyncQuote = QUOTE,
        DocumentStats = QUOTE,
        Note = NOTE,
        Notes = NOTE,
        NoteSync = NOTE,
        Rating = BOOK_RATING,
        RatingSync = BOOK_RATING,
        BookRating = BOOK_RATING,
        Meta = BOOK_META,
        BookData = BOOK_META,
        BookMetaSync = BOOK_META,
        BookStatsData = BOOK_META,
        PublicationMetadata = BOOK_META,
        Position = BOOK_LAST_POS,
        LastPosition = BOOK_LAST_POS,
        LastReadPosition = BOOK_LAST_POS,
        LastTextPositionSync = BOOK_LAST_POS,
        PublicationPosition = BOOK_LAST_POS,
        BooksAccess = BOOK_LAST_POS,
        BookAccessCount = BOOK_LAST_POS,
        BooksTimes = BOOK_TIME_STATS,
        TimeStatsData = BOOK_TIME_STATS,
        Shelf = SHELF,
        ShelvesSync = SHELF,
        ContentInfo = SHELF,
        MetaResponse = BOOK_META_RESPONSE,
        ShelfExport = SHELF_EXPORT_RESPONSE,
        ShelvesExport = SHELF_EXPORT_RESPONSE,
        TextFragments = TextItem,
    }
}
