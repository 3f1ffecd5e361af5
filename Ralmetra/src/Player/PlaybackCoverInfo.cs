using Ralmetra.Publication;
using Optional;

namespace Ralmetra.Player
{
    /// <summary>
    /// The covers of what plays, as files on the device: a large one (the playback cover, or the
    /// cover) and a small one. None where no such file is on the device yet.
    /// </summary>
    public sealed class PlaybackCoverInfo
    {
        public PlaybackCoverInfo(Option<PublicationCover> largeCover, Option<PublicationCover> smallCover)
        {
            LargeCover = largeCover;
            SmallCover = smallCover;
        }

        public Option<PublicationCover> LargeCover { get; }

        public Option<PublicationCover> SmallCover { get; }
    }
}
