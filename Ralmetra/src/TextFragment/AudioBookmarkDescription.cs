using System;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;

namespace Ralmetra.TextFragment
{
    /// <summary>
    /// A bookmark at a time in an audiobook, named "title, h:mm:ss".
    /// </summary>
    public class AudioBookmarkDescription : BookmarkDescription
    {
        public AudioBookmarkDescription(Guid publicationLocalId, AudioPosition position, string title)
            : base(publicationLocalId, title)
        {
            Position = position ?? throw new ArgumentNullException(nameof(position));
        }

        public AudioPosition Position { get; }

        public override long TextStart => EpubPosition.encodeLastPos((short)Position.Mp3FileIndex, Position.SecondsOffset);

        protected override string BaseName() => $"{Title}, {TimeSpan.FromSeconds(Position.SecondsOffset):h\\:mm\\:ss}";
    }
}
