/*
 * Declares the bookshelf operations: building item lists for shelves, the trash and custom
 * collections, renaming, creating and deleting collections, moving books between shelf, trash and
 * collections, and clearing downloaded fragments. Removal runs asynchronously and reports its
 * outcome as RemoveResult objects, whose separate ebook and audiobook flags show which part of a
 * book went.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Common.Bookshelves
{
    public interface IBookShelfService
    {
        bool HideAudiobooks
        {
            get;
            set;
        }

        IEnumerable<BookshelfItem> GetTrashBookshelfItems();

        /// <summary>
        /// All four filters are optional and default to null, so a bare call needs no arguments.
        /// </summary>
        IEnumerable<BookBookshelfItem> GetBookshelfItems(
            long? collectionId = null,
            IEnumerable<long> docsInCollection = null,
            IBookShelfWrapper bookShelf = null,
            IEnumerable<BookBookshelfItem> bookshelfItems = null);

        IEnumerable<BookshelfItem> GetCustomCollectionBookshelfItems(BookBookshelfItem selectedBook = null);

        void UpdateBookshelfName(long id, string newName);

        void RemoveCollection(long id);

        bool BookshelfWithNameExists(string name, long? ignoreCollectionId = null);

        void RemoveFromCollection(long collectionId, long versionInfoId);

        /// <summary>
        /// The single and batch overloads share the moveToTrash flag and both default
        /// handleBothPartsOfSynchrobook to true; the batch form returns a sequence of RemoveResult.
        /// </summary>
        Task<RemoveResult> RemoveFromShelf(long versionInfoId, bool moveToTrash, bool handleBothPartsOfSynchrobook = true);

        Task<IEnumerable<RemoveResult>> RemoveFromShelf(IEnumerable<long> versionInfoIds, bool moveToTrash, bool handleBothPartsOfSynchrobook = true);

        bool HasDownloadedFragments
        {
            get;
        }

        void RemoveAllFragments();

        bool AddOrRemoveBookFromCollection(long collectionId, long versionId);

        void MergeSynchrobookCollections(long ebookVersionId, long audiobookVersionId);

        void RestoreFromTrash(long versionId);

        void RestoreFromTrash(IEnumerable<long> versionIds);

        long CreateCollection(string collectionName);

        bool CollectionExists(long collectionId);
    }
}
