/*
 * Two event types, one per jump direction, each carry an integer interval and are raised through
 * their static Publish. Publish wraps the value and hands the new object to the client events hub.
 */
namespace Ralmetra.Mobile.Db.Events
{
    public static partial class AudioSettingsEvents
    {
        public class JumpBackwardTimeChanged
        {
            /// <summary>
            /// Private, so Publish is the only way to create an instance.
            /// </summary>
            JumpBackwardTimeChanged(int interval)
            {
                Interval = interval;
            }

            public int Interval { get; }

            public static void Publish(int interval)
                => Ralmetra.Core.Utils.Client.EventsHub.Publish(new JumpBackwardTimeChanged(interval));
        }

        public class JumpForwardTimeChanged
        {
            JumpForwardTimeChanged(int interval)
            {
                Interval = interval;
            }

            public int Interval { get; }

            public static void Publish(int interval)
                => Ralmetra.Core.Utils.Client.EventsHub.Publish(new JumpForwardTimeChanged(interval));
        }
    }
}
