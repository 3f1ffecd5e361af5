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
    }
}
