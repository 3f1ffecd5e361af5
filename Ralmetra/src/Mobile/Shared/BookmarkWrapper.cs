using System;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// Adapts a bookmark of the older document database to the shared IBookmarkWrapper; the
    /// members read and write straight through to the wrapped bookmark.
    /// </summary>
    public class BookmarkWrapper : IBookmarkWrapper
    {
        private readonly IBookmark _bookmark;

        public BookmarkWrapper(IBookmark bookmark)
        {
            _bookmark = bookmark ?? throw new ArgumentNullException(nameof(bookmark));
        }

        public long TextLength
        {
            get => _bookmark.TextLength;
            set => _bookmark.TextLength = value;
        }

        public long Id => _bookmark.Id;

        public object Bookmark => _bookmark;

        public string Name => _bookmark.Name;

        public DateTime CreationDate => _bookmark.CreationDate;

        public short ChapterIndex => _bookmark.Position.chapterIndex;

        public int Position => _bookmark.Position.position;

        public long DocumentId => _bookmark.DocId;
    }
}
