using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.Events
{
    /// <summary>
    /// Changes of the app's own data, published through EventsHub for whoever reacts to them.
    /// </summary>
    public static class DomainEvents
    {
        /// <summary>The user picked another country (server and texts follow it).</summary>
        public sealed class CountryChanged
        {
            private static readonly CountryChanged Instance = new CountryChanged();

            private CountryChanged()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The setting that allows downloads over a mobile network changed.</summary>
        public sealed class AllowDownloadOnGsmSettingChanged
        {
            private AllowDownloadOnGsmSettingChanged(bool allowDownloadOnGsm)
            {
                AllowDownloadOnGsm = allowDownloadOnGsm;
            }

            public bool AllowDownloadOnGsm { get; }

            public static void Publish(bool allowDownloadOnGsm) =>
                EventsHub.Publish(new AllowDownloadOnGsmSettingChanged(allowDownloadOnGsm));
        }

        /// <summary>The file of a downloaded ebook is not on the disk (or cannot be read).</summary>
        public sealed class EbookFileMissing
        {
            private EbookFileMissing(Guid localId)
            {
                LocalId = localId;
            }

            public Guid LocalId { get; }

            public static void Publish(Guid localId) => EventsHub.Publish(new EbookFileMissing(localId));
        }

        /// <summary>A reading time record was added to the database.</summary>
        public sealed class TimeStatsAdded
        {
            private static readonly TimeStatsAdded Instance = new TimeStatsAdded();

            private TimeStatsAdded()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The user asked to log out; the logout itself follows.</summary>
        public sealed class LogoutRequest
        {
            private static readonly LogoutRequest Instance = new LogoutRequest();

            private LogoutRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The user's session ended and the user's data was cleared.</summary>
        public sealed class UserLoggedOut
        {
            private static readonly UserLoggedOut Instance = new UserLoggedOut();

            private UserLoggedOut()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The user asked to play an audio chapter (by its local id) from the table of contents.</summary>
        public sealed class ChapterPlaybackRequested
        {
            private ChapterPlaybackRequested(Guid audioChapterId)
            {
                AudioChapterId = audioChapterId;
            }

            public Guid AudioChapterId { get; }

            public static void Publish(Guid audioChapterId) => EventsHub.Publish(new ChapterPlaybackRequested(audioChapterId));
        }

        /// <summary>The reader opened an ebook (its local id) or closed it (None).</summary>
        public sealed class CurrentOpenEpubChanged
        {
            private CurrentOpenEpubChanged(Optional.Option<Guid> localId)
            {
                LocalId = localId;
            }

            public Optional.Option<Guid> LocalId { get; }

            public static void Publish(Optional.Option<Guid> localId) => EventsHub.Publish(new CurrentOpenEpubChanged(localId));
        }
    }
}
