using Ralmetra.Kindle.Utils.Client;

namespace Ralmetra.Kindle.Common.Events
{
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

        /// <summary>The texts' culture changed: open windows redraw their texts.</summary>
        public sealed class UiCultureChanged
        {
            private static readonly UiCultureChanged Instance = new UiCultureChanged();

            private UiCultureChanged()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>A synchronization with the server and the Kindle ended, in any state.</summary>
        public sealed class SyncFinished
        {
            private static readonly SyncFinished Instance = new SyncFinished();

            private SyncFinished()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
