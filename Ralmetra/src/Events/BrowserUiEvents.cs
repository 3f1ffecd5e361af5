using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    /// <summary>
    /// The in-app browser screen opened for the action was closed.
    /// </summary>
    public static partial class UiEvents
    {
        public class BrowserClosed
        {
            private BrowserClosed(BrowserAction action)
            {
                Action = action;
            }

            public BrowserAction Action { get; }

            public static void Publish(BrowserAction action) => EventsHub.Publish(new BrowserClosed(action));
        }
    }
}
