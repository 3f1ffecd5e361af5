/*
 * Adapts a database IBookShelf to the shared IBookShelfWrapper interface by forwarding every
 * property and call to the wrapped shelf. Setting Name or IsRemoved changes the wrapped object
 * directly, and Save calls the wrapped shelf's save method.
 */
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Mobile.Shared
{
    public class BookShelfWrapper : IBookShelfWrapper
    {
        /// <summary>
        /// Internal, so only code in this assembly can reach the underlying shelf.
        /// </summary>
        internal IBookShelf WrappedBookShelf { get; private set; }

        public BookShelfWrapper(IBookShelf bookShelf)
        {
            WrappedBookShelf = bookShelf;
        }

        public int Count
        {
            get
            {
                return WrappedBookShelf.Count;
            }
        }

        public long Id
        {
            get
            {
                return WrappedBookShelf.Id;
            }
        }

        public bool IsCustom
        {
            get
            {
                return WrappedBookShelf.IsCustom;
            }
        }

        public bool IsRemoved
        {
            get
            {
                return WrappedBookShelf.IsRemoved;
            }
            set
            {
                WrappedBookShelf.IsRemoved = value;
            }
        }

        public string Name
        {
            get
            {
                return WrappedBookShelf.Name;
            }
            set
            {
                WrappedBookShelf.Name = value;
            }
        }

        public bool AddDocument(IVersionInfo versionInfo)
        {
            // AddDocument, Contains and DeleteDocument need a VersionInfoWrapper to reach the
            // database version info. For any other IVersionInfo, or null, the as-cast yields null
            // and the call returns false without touching the shelf.
            var viw = versionInfo as VersionInfoWrapper;
            if (viw == null)
                return false;

            return WrappedBookShelf.addDocument(viw.WrappedVersioninfo);
        }

        public bool Contains(IVersionInfo versionInfo)
        {
            var viw = versionInfo as VersionInfoWrapper;
            if (viw == null)
                return false;

            return WrappedBookShelf.Contains(viw.WrappedVersioninfo);
        }

        /// <summary>
        /// This overload checks by version id, so it needs no unwrapping.
        /// </summary>
        public bool Contains(long versionId)
        {
            return WrappedBookShelf.Contains(versionId);
        }

        public bool DeleteDocument(IVersionInfo versionInfo)
        {
            var viw = versionInfo as VersionInfoWrapper;
            if (viw == null)
                return false;

            return WrappedBookShelf.delDocument(viw.WrappedVersioninfo);
        }

        public void Save()
        {
            WrappedBookShelf.save();
        }
    }
}
