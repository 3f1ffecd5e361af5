using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    /// <summary>
    /// Messages about the main view's lifecycle; each is a dataless signal published through the
    /// EventsHub.
    /// </summary>
    public static partial class UiEvents
    {
        public class MainViewStarted
        {
            private static readonly MainViewStarted Instance = new();

            private MainViewStarted()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class MainViewStopped
        {
            private static readonly MainViewStopped Instance = new();

            private MainViewStopped()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The Kindle shelf's filter panel asks to be closed.
        /// </summary>
        public class KindleShelfFilterCloseRequested
        {
            private static readonly KindleShelfFilterCloseRequested Instance = new();

            private KindleShelfFilterCloseRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The Kindle shelf's information panel asks to be closed.
        /// </summary>
        public class KindleShelfInformationCloseRequested
        {
            private static readonly KindleShelfInformationCloseRequested Instance = new();

            private KindleShelfInformationCloseRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
