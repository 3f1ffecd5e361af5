/*
 * Defines cover-deletion messages that can only be created through their static Publish methods,
 * which wrap an id in a new message and pass it to EventsHub; the broken-covers message carries no
 * data and goes to ReplayEventsHub instead.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Db.Events
{
    public static class CoverEvents
    {
        public class DeletePublicationCover
        {
            /// <summary>
            /// The private constructor forces every instance to be created through Publish.
            /// </summary>
            private DeletePublicationCover(long remoteId)
            {
                RemoteId = remoteId;
            }

            public long RemoteId { get; }

            public static void Publish(long remoteId)
            {
                EventsHub.Publish(new DeletePublicationCover(remoteId));
            }
        }

        public class DeletePlaybackCover
        {
            private DeletePlaybackCover(long remoteId)
            {
                RemoteId = remoteId;
            }

            public long RemoteId { get; }

            public static void Publish(long remoteId)
            {
                EventsHub.Publish(new DeletePlaybackCover(remoteId));
            }
        }

        public class DeleteBrokenCovers
        {
            private DeleteBrokenCovers()
            {
            }

            /// <summary>
            /// One shared instance serves every PublishReplay call, since the message holds no
            /// state.
            /// </summary>
            private static readonly DeleteBrokenCovers Instance = new DeleteBrokenCovers();

            public static void PublishReplay()
            {
                ReplayEventsHub.PublishReplay(Instance);
            }
        }
    }
}
