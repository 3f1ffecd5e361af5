/*
 * Publishes one shared, parameterless logout event object through the event hub, so every publish
 * sends that same instance.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Kindle.Domain.Events;

public static class KindleDomainEvents
{
    public class UserLoggedOut
    {
        private UserLoggedOut() { }

        static readonly UserLoggedOut Instance = new UserLoggedOut();

        public static void Publish()
        {
            EventsHub.Publish(Instance);
        }
    }
}
