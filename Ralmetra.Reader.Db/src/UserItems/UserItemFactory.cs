/*
 * Gives static access to user items such as bookshelves, quotes, notes, bookmarks and underscores
 * by forwarding every call to one SqlUserItemFactory created when the class is first used. The
 * Create methods build new items, some tied to a document version, and take a guid string from the
 * caller. The mapping properties return the objects used to get, create and delete stored items of
 * each kind. Clipboard, TopRated, RecentlyDownloaded and Trash expose special shelves from the
 * same factory.
 */
namespace Ralmetra.Reader.Db.UserItems
{    
    using Ralmetra.Reader.Db;
    using Ralmetra.Reader.Db.Sql.UserItems;

    public static class UserItemFactory
    {
        /// <summary>
        /// This is the one factory behind every member; being static readonly, it is shared by all
        /// callers for the life of the process.
        /// </summary>
        private static readonly IUserItemFactory factory = new SqlUserItemFactory();

        /// <summary>
        /// Ties the underscore to the given document version and passes the guid through unchanged.
        /// </summary>
        public static IUnderscore CreateUnderscore( Documents.VersionInfo ver, string guid )
        {
            return factory.CreateUnderscore( ver, guid );
        }

        public static IBookShelf CreateBookShelf()
        {
            return factory.CreateBookShelf();
        }

        public static IQuote CreateQuote( Documents.VersionInfo docVer, string guid )
        {
            return factory.CreateQuote( docVer, guid );
        }

        public static INote CreateNote( string guid )
        {
            return factory.CreateNote( guid );
        }

        public static IBookmark CreateBookmark( Documents.VersionInfo docVer, string guid )
        {
            return factory.CreateBookmark( docVer, guid );
        }

        public static IBookShelf Clipboard
        {
            get { return factory.Clipboard; }
        }


        /// <summary>Fake bookshelf providing list of topRated documents</summary>
        public static IBookShelf TopRated
        {
            get { return factory.TopRated; }
        }

        /// <summary>Fake bookshelf providing list of recently downloaded documents</summary>
        public static IBookShelf RecentlyDownloaded
        {
            get { return factory.RecentlyDownloaded; }
        }

        public static IBookShelf Trash
        {
            get { return factory.Trash; }
        }


        /// <summary>Returns quote manager to get,create,delete quotes from application database</summary>
        public static IQuoteMapping Quotes
        {
            get { return factory.Quotes; }
        }


        public static IBookmarkMapping Bookmarks
        {
            get { return factory.Bookmarks; }
        }


        public static IUnderscoreMapping Underscores
        {
            get { return factory.Underscores; }
        }


        public static IBookShelfMapping Bookshelves
        {
            get { return factory.Bookshelves; }
        }

        public static INoteMapping Notes
        {
            get { return factory.Notes; }
        }


        /// <summary>Pobiera informacje zmapowane z określonej książki. Każdy obiekt zwracany jest mapowany do książki o określonym Id.</summary>
        public static IDocumentLinkedItemMapping DocumentLinkedItems
        {
            get { return factory.DocumentLinkedItems; }
        }

        /// <summary>
        /// Builds a shelf from a given id, name and ordering value, unlike the parameterless
        /// overload.
        /// </summary>
        public static IBookShelf CreateBookShelf( long id, string name, int order )
        {
            return factory.CreateBookShelf( id, name, order );
        }
    }
}
