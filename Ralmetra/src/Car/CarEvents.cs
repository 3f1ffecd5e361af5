using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Car
{
    /// <summary>
    /// Messages of the car's media browser.
    /// </summary>
    public static class CarEvents
    {
        /// <summary>Playback of another publication was started from the car.</summary>
        public class CarPlaybackStarted
        {
            private static readonly CarPlaybackStarted Instance = new CarPlaybackStarted();

            private CarPlaybackStarted()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
