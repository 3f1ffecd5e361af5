namespace Ralmetra.Events.Player;

using Core.Utils.Client;

public static class PlaybackEvents
{
    /// <summary>The playback was stopped and its list, book and sample let go.</summary>
    public class PlaybackCleared
    {
        PlaybackCleared() { }
        public static void Publish(){
            EventsHub.Publish(Instance);
        }

        static PlaybackCleared Instance = new ();
    }
}
