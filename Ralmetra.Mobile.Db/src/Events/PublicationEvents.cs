/*
 * Defines three data-free event types, each holding one shared instance that its static Publish
 * sends through EventsHub. Subscribers can tell the events apart only by their type.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Db.Events
{
    public static class PublicationEvents
    {
        public class EndDateHasChanged
        {
            /// <summary>
            /// Private, so outside code cannot create more of these, and Publish always sends the
            /// same Instance.
            /// </summary>
            EndDateHasChanged() { }

            public static void Publish()
            {
                EventsHub.Publish(Instance);
            }

            private static readonly EndDateHasChanged Instance = new EndDateHasChanged();
        }

        public class PublicationIsReadyToOpenChanged
        {
            PublicationIsReadyToOpenChanged() { }

            public static void Publish()
            {
                EventsHub.Publish(Instance);
            }

            private static readonly PublicationIsReadyToOpenChanged Instance = new PublicationIsReadyToOpenChanged();
        }

        public class MarkedAsRead
        {
            MarkedAsRead() { }

            public static void Publish()
            {
                EventsHub.Publish(Instance);
            }

            private static readonly MarkedAsRead Instance = new MarkedAsRead();
        }
    }
}
