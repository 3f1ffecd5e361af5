/*
 * Wraps a new playback speed in an event object and passes it to the client events hub.
 */
namespace Ralmetra.Mobile.Db.Events
{
    public static partial class AudioSettingsEvents
    {
        public class PlaybackSpeedChanged
        {
            PlaybackSpeedChanged(float speed)
            {
                Speed = speed;
            }

            public float Speed { get; }

            /// <summary>
            /// No range check: any float, including NaN, is passed on.
            /// </summary>
            public static void Publish(float speed) 
                => Ralmetra.Core.Utils.Client.EventsHub.Publish(new PlaybackSpeedChanged(speed));
        }
    }
}
