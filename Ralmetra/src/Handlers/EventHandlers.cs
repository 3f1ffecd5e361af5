using System.Linq;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// Starts the app's event handlers once the container is filled: every IHandleEvent registered
    /// in it is created, which subscribes it to its events.
    /// </summary>
    public static class EventHandlers
    {
        public static void Init()
        {
            IoCContainer.Instance.ResolveAll<IHandleEvent>().ToList();
        }
    }
}
