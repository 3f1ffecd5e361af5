/*
 * Raises an event with a stored user name, passed to the client events hub through the static
 * Publish.
 */
using Optional;

namespace Ralmetra.Mobile.Db.Events
{
    public static partial class AppConfigEvents
    {
        public class UserNameStored
        {
            UserNameStored(Option<string> userName)
            {
                UserName = userName;
            }

            /// <summary>
            /// An absent name is carried as an empty Option rather than a null string.
            /// </summary>
            public Option<string> UserName { get; }

            public static void Publish(Option<string> userName) 
                => Ralmetra.Core.Utils.Client.EventsHub.Publish(new UserNameStored(userName));
        }
    }
}
