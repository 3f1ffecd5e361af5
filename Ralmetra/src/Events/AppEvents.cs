using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    /// <summary>
    /// App-wide lifecycle messages; each is a dataless signal published through the EventsHub.
    /// </summary>
    public static class AppEvents
    {
        public class AppEntersForeground
        {
            private static readonly AppEntersForeground Instance = new();

            private AppEntersForeground()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class AppEntersBackground
        {
            private static readonly AppEntersBackground Instance = new();

            private AppEntersBackground()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>The app's start-up (database, container, handlers) has finished.</summary>
        public class AppInitialized
        {
            private static readonly AppInitialized Instance = new();

            private AppInitialized()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The app came back to the screen (a resume that is no configuration change).
        /// </summary>
        public class AppResumed
        {
            private static readonly AppResumed Instance = new();

            private AppResumed()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// A new activity starts the UI: services that keep state of the previous one drop it.
        /// </summary>
        public class ResetStateFullDependenciesRequest
        {
            private static readonly ResetStateFullDependenciesRequest Instance = new();

            private ResetStateFullDependenciesRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
