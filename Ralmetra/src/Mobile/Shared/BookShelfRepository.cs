/*
 * Exposes the reader database's bookshelves to shared mobile code as IBookShelfWrapper objects,
 * reading through UserItemFactory.Bookshelves and ShelfSearch. Each lookup wraps the underlying
 * shelves in new BookShelfWrapper instances, so two calls return different wrapper objects for the
 * same shelf. The document-id maps are passed through without wrapping.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Mobile.Shared
{
    public class BookShelfRepository : IBookShelfRepository
    {
        private const string Tag = "BookShelfRepository";
        private readonly ILogService _logService;

        public BookShelfRepository(ILogService logService)
        {
            _logService = logService;
        }

        public IBookShelfWrapper Trash
        {
            get
            {
                return new BookShelfWrapper(UserItemFactory.Bookshelves.Trash);
            }
        }

        public IBookShelfWrapper Create()
        {
            return new BookShelfWrapper(UserItemFactory.CreateBookShelf());
        }

        public IEnumerable<IBookShelfWrapper> GetAllCustom()
        {
            // Select is lazy: wrappers are created as the caller enumerates, and enumerating again
            // creates new ones.
            return UserItemFactory.Bookshelves.AllCustom.Select(shelf => new BookShelfWrapper(shelf));
        }

        public IEnumerable<IBookShelfWrapper> GetAllItems()
        {
            // Shelves come in ascending shelf order with the platform extension omitted. The log
            // lists each shelf as "(id - name)", for example shelves=[(1 - Reading), (4 - Trash)].
            var allShelves = ShelfSearch.BookShelves(new ShelfSearchArgument { Order = ItemSortOrder.SHELF_ORDER_ASC, OmitPlatformExtension = true });
            _logService.LogEvent(Tag, $"GetAllBookShelves shelves=[{string.Join(", ", allShelves.Select(x => $"({x.Id} - {x.Name})"))}]");
            return allShelves.Select(shelf => new BookShelfWrapper(shelf));
        }

        public IEnumerable<IBookShelfWrapper> GetAllShelves(IVersionInfo versionInfo)
        {
            // Only a VersionInfoWrapper can be unwrapped. Any other IVersionInfo, or null, returns
            // null rather than an empty sequence.
            var viw = versionInfo as VersionInfoWrapper;
            if (viw == null)
                return null;

            return UserItemFactory.Bookshelves.getAllShelves(viw.WrappedVersioninfo).Select(shelf => new BookShelfWrapper(shelf));
        }

        public IEnumerable<long> GetDocumentsInCollection(long collectionId)
        {
            return UserItemFactory.Bookshelves.GetAllDocumentIdsInCollection(collectionId);
        }

        public IDictionary<long, IEnumerable<long>> GetDocumentsByCollections()
        {
            return UserItemFactory.Bookshelves.GetAllDocumentIdsByCollections();
        }

        public IDictionary<long, IEnumerable<long>> GetCollectionsByDocuments()
        {
            return UserItemFactory.Bookshelves.GetAllCollectionIdsByDocuments();
        }

        public IBookShelfWrapper GetById(long id)
        {
            var bookshelf = UserItemFactory.Bookshelves.getById(id);
            // An unknown id returns null rather than a wrapper around nothing.
            if (bookshelf == null)
                return null;

            return new BookShelfWrapper(bookshelf);
        }
    }
}
