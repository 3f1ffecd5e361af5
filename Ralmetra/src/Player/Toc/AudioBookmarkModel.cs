using Ralmetra.Mobile.Db.TextFragments.Models;
using Optional;

namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// An audio bookmark's row. Its name is "title, h:mm:ss" (the file's title and the time in
    /// it): the title is shown on one line, the time as " - h:mm:ss".
    /// </summary>
    public class AudioBookmarkModel : IAudioBookmarkModel
    {
        private const string TimeSeparator = ", ";

        public AudioBookmarkModel(IBookmark bookmark)
        {
            if (bookmark is null)
            {
                throw new ArgumentNullException(nameof(bookmark));
            }
            var name = bookmark.Name.ValueOr(string.Empty);
            var separator = name.LastIndexOf(TimeSeparator, StringComparison.Ordinal);
            var title = separator < 0 ? name : name.Substring(0, separator);
            var time = separator < 0 ? string.Empty : name.Substring(separator + TimeSeparator.Length);

            LocalId = bookmark.LocalId;
            PublicationLocalId = bookmark.Publication?.LocalId ?? Guid.Empty;
            Position = bookmark.TextStart;
            Title = title.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            LocationInPublication = $" - {time}";
            FormattedTime = bookmark.CreatedDate.LocalDateTime.ToString("g");
        }

        public Guid LocalId { get; }

        public Guid PublicationLocalId { get; }

        public long Position { get; }

        public string Title { get; }

        public string LocationInPublication { get; }

        public string FormattedTime { get; }
    }
}
