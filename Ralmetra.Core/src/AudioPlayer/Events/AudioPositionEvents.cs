/*
 * Defines two event types. One carries an audiobook's id and a playback position; the other
 * carries the remote ids of a publication and an audiobook whose audio ended. Each has a private
 * constructor, so its static Publish is the only way to create and send one through EventsHub.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Core.AudioPlayer.Events;

public static class AudioPositionEvents
{
    public class AudioPositionChanged
    {
        private AudioPositionChanged(Guid audiobookId, long position)
        {
            AudiobookId = audiobookId;
            Position = position;
        }

        public Guid AudiobookId { get; }

        public long Position { get; }

        public static void Publish(Guid audiobookId, long position)
        {
            EventsHub.Publish(new AudioPositionChanged(audiobookId, position));
        }
    }

    public class AudioEnded
    {
        private AudioEnded(long publicationRemoteId, long audiobookRemoteId)
        {
            PublicationRemoteId = publicationRemoteId;
            AudiobookRemoteId = audiobookRemoteId;
        }

        public long PublicationRemoteId { get; }

        public long AudiobookRemoteId { get; }

        /// <summary>
        /// The arguments go straight into the remote-id properties, with no checks made.
        /// </summary>
        public static void Publish(long publicationId, long audiobookId)
        {
            EventsHub.Publish(new AudioEnded(publicationId, audiobookId));
        }
    }
}
