namespace Ralmetra.Events.Player;

using Core.Utils.Client;
using Mobile.Sync.Publications.Audio;

/// <summary>
/// The audiobook was switched to another lector (narrator); what was loaded for the old one is
/// stale.
/// </summary>
public static class AudioUpdateEvents
{
    public class UpdateToLector
    {
        private UpdateToLector(AudioContentInfo contentInfo)
        {
            ContentInfo = contentInfo;
        }

        public AudioContentInfo ContentInfo { get; }

        public static void Publish(AudioContentInfo contentInfo) => EventsHub.Publish(new UpdateToLector(contentInfo));
    }
}
