using System;
using Ralmetra.Mobile.Db.TextFragments.Models;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// A bookmark as the bookmarks tab shows it. Its stored name is the title followed by the page
    /// after the last space ("Title 27"); line breaks in it read as spaces.
    /// </summary>
    public class BookmarkItemModel : IBookmarkItemModel
    {
        public BookmarkItemModel(IBookmark bookmark)
        {
            if (bookmark == null)
            {
                throw new ArgumentNullException(nameof(bookmark));
            }

            LocalId = bookmark.LocalId;
            Position = bookmark.TextStart;
            FormattedTime = bookmark.CreatedDate.ToLocalTime().ToString("g");
            PublicationLocalId = bookmark.Publication?.LocalId ?? Guid.Empty;
            var name = bookmark.Name.ValueOr(string.Empty).Replace('\r', ' ').Replace('\n', ' ');
            var lastSpace = name.LastIndexOf(' ');
            Title = lastSpace < 0 ? name : name.Substring(0, lastSpace);
            LocationInPublication = $"S.{(lastSpace < 0 ? string.Empty : name.Substring(lastSpace + 1))} - ";
        }

        public string Title { get; }
        public string LocationInPublication { get; }
        public Guid PublicationLocalId { get; }
        public long Position { get; }
        public Guid LocalId { get; }
        public string FormattedTime { get; }
    }
}
