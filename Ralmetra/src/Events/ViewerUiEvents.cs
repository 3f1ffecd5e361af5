using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    public static partial class UiEvents
    {
        /// <summary>
        /// The reader's contents panel switched tabs: every open swipe view in its lists closes.
        /// </summary>
        public class SwipeViewCloseAllRequest
        {
            private static readonly SwipeViewCloseAllRequest Instance = new();

            private SwipeViewCloseAllRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
