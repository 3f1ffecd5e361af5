using System;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Optional;

namespace Ralmetra.TextFragment
{
    /// <summary>
    /// A bookmark on the page shown in the reader: the page's first and last positions bound the
    /// range that an existing bookmark must fall in to be toggled off.
    /// </summary>
    public class EbookBookmarkDescription : BookmarkDescription
    {
        public EbookBookmarkDescription(Guid publicationLocalId, string title, EpubPosition currentPosition,
            Option<int> currentPage, EpubPosition startPosition, EpubPosition endPosition, Option<AudioPosition> audioPosition)
            : base(publicationLocalId, title)
        {
            CurrentPosition = currentPosition ?? throw new ArgumentNullException(nameof(currentPosition));
            StartPosition = startPosition ?? throw new ArgumentNullException(nameof(startPosition));
            EndPosition = endPosition ?? throw new ArgumentNullException(nameof(endPosition));
            CurrentPage = currentPage;
            AudioPosition = audioPosition;
        }

        public EpubPosition CurrentPosition { get; }

        public Option<int> CurrentPage { get; }

        public EpubPosition StartPosition { get; }

        public EpubPosition EndPosition { get; }

        public Option<AudioPosition> AudioPosition { get; }

        public override long TextStart => EpubPosition.encodeLastPos(CurrentPosition.chapterIndex, CurrentPosition.position);

        /// <summary>
        /// "title page"; without a page (read aloud) "title chapter"; without either the title.
        /// </summary>
        protected override string BaseName() =>
            CurrentPage.Match(
                page => $"{Title} {page}",
                () => AudioPosition.Match(_ => $"{Title} {CurrentPosition.chapterIndex}", () => Title));

        /// <summary>
        /// Both bounds count as inside.
        /// </summary>
        public bool IsInRange(EpubPosition position) =>
            Compare(position, StartPosition) >= 0 && Compare(position, EndPosition) <= 0;

        private static int Compare(EpubPosition a, EpubPosition b) =>
            a.chapterIndex != b.chapterIndex ? a.chapterIndex.CompareTo(b.chapterIndex) : a.position.CompareTo(b.position);
    }
}
