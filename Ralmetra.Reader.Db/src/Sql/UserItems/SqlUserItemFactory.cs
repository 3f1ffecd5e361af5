/*
 * Creates SQL-backed bookmarks, quotes, notes, underscores and shelves, and hands out the mapping
 * objects for them. Each mapping is created the first time it is used and kept in a static field,
 * so every factory instance shares the same mapping objects. The four built-in shelves are read
 * from static fields on SqlBookShelfMapping, not created here.
 */
using System;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    /// <summary>
    /// <see cref="SqlUserItem"/> factory
    /// </summary>
    internal class SqlUserItemFactory : IUserItemFactory
    {
        /// <summary>
        /// Static and null until the matching property is first read; they are shared by all
        /// factory instances.
        /// </summary>
        private static IQuoteMapping quote;
        private static IBookmarkMapping bookmark;
        private static IBookShelfMapping shelves;
        private static INoteMapping notes;

        /// <summary>
        /// Each Create method only constructs the object from the given arguments.
        /// </summary>
        public IUnderscore CreateUnderscore(VersionInfo ver, string guid)
        {
            return new SqlUnderscoreInfo(ver, guid);
        }

        public IBookShelf CreateBookShelf()
        {
            return new SqlBookShelfInfo();
        }

        public IBookShelf CreateBookShelf(long id, string name, int order)
        {
            return new SqlBookShelfInfo(id, name, order);
        }

        public IQuote CreateQuote(VersionInfo docVer, string guid)
        {
            return new SqlQuoteInfo(docVer, guid);
        }

        public INote CreateNote(string guid)
        {
            return new SqlNoteInfo(guid);
        }

        public IBookmark CreateBookmark(VersionInfo docVer, string guid)
        {
            return new SqlBookmarkInfo(docVer, guid);
        }

        /// <summary>
        /// The built-in shelves come from SqlBookShelfMapping's static fields. Whatever those
        /// fields hold is returned, including null if they are unset.
        /// </summary>
        public IBookShelf Clipboard
        {
            get
            {
                return SqlBookShelfMapping.clip;
            }
        }

        public IBookShelf TopRated
        {
            get
            {
                return SqlBookShelfMapping.topRated;
            }
        }

        public IBookShelf RecentlyDownloaded
        {
            get
            {
                return SqlBookShelfMapping.downloaded;
            }
        }

        public IBookShelf Trash
        {
            get
            {
                return SqlBookShelfMapping.trash;
            }
        }

        public IQuoteMapping Quotes
        {
            get
            {
                if (quote == null)
                {
                    quote = new SqlQuoteMapping();
                }
                return quote;
            }
        }

        public IBookmarkMapping Bookmarks
        {
            get
            {
                if (bookmark == null)
                {
                    bookmark = new SqlBookmarkMapping();
                }
                return bookmark;
            }
        }

        /// <summary>
        /// Always throws, even though CreateUnderscore still builds underscore objects.
        /// </summary>
        public IUnderscoreMapping Underscores
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IBookShelfMapping Bookshelves
        {
            get
            {
                if (shelves == null)
                {
                    shelves = new SqlBookShelfMapping();
                }
                return shelves;
            }
        }

        public INoteMapping Notes
        {
            get
            {
                if (notes == null)
                {
                    notes = new SqlNoteMapping();
                }
                return notes;
            }
        }

        /// <summary>
        /// Returns the same object as Bookmarks, so it creates that mapping if needed. The cast
        /// succeeds only if SqlBookmarkMapping implements IDocumentLinkedItemMapping.
        /// </summary>
        public IDocumentLinkedItemMapping DocumentLinkedItems
        {
            get
            {
                return (IDocumentLinkedItemMapping)Bookmarks;
            }
        }
    }
}
