using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Sync.Publications.Formats;

/// <summary>
/// Class containing events for AvailableFormatsSync
/// </summary>
public static class AvailableFormatsSyncEvents
{
    /// <summary>
    /// Event for notyfying when formats data was stored properly
    /// </summary>
    public class FormatsDataStored
    {
        /// <summary>
        /// The constructor is private, so one shared instance is published each time.
        /// </summary>
        private FormatsDataStored()
        {
        }

        /// <summary>
        /// Publishes event informing that formats data was stored perfectly
        /// </summary>
        public static void Publish()
        {
            EventsHub.Publish(Instance);
        }

        /// <summary>
        /// instance used in publishing events
        /// </summary>
        private static readonly FormatsDataStored Instance = new ();
    }
}
