using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.Events
{
    /// <summary>
    /// What push handling tells the rest of the app through EventsHub: a message asked for a sync,
    /// the push token was (or was not) registered, and the user opened the app from a push.
    /// </summary>
    public static class PushEvents
    {
        /// <summary>A push message (or a token stored for a signed-in user) asks for a sync.</summary>
        public sealed class SyncRequested
        {
            private static readonly SyncRequested Instance = new SyncRequested();

            private SyncRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>Whether the device's push token is registered with the push service.</summary>
        public sealed class TokenStatusEvent
        {
            private TokenStatusEvent(bool isRegistered)
            {
                IsRegistered = isRegistered;
            }

            public bool IsRegistered { get; }

            public static void Publish(bool isRegistered) => EventsHub.Publish(new TokenStatusEvent(isRegistered));
        }

        /// <summary>The app was opened from a push notification.</summary>
        public sealed class PushOccured
        {
            private static readonly PushOccured Instance = new PushOccured();

            private PushOccured()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The push notification the user opened leads to the main screen.</summary>
        public sealed class PushToMainScreenOccured
        {
            private static readonly PushToMainScreenOccured Instance = new PushToMainScreenOccured();

            private PushToMainScreenOccured()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
