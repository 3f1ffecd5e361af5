/*
 * Publishing side for position changes, naming the audiobook by its long id.
 */
namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IAudioPositionChangedNotificationController
    {
        void NotifyAudioPositionChanged(long audiobookId);
    }
}
