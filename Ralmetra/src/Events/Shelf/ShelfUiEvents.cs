using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    public static partial class UiEvents
    {
        /// <summary>
        /// The shelf filters panel asks to be closed.
        /// </summary>
        public class ShelfFilterCloseRequested
        {
            private static readonly ShelfFilterCloseRequested Instance = new();

            private ShelfFilterCloseRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
