/*
 * Full playback contract plus setting up audio from a url string.
 */
namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IFragmentPlaybackService : IPlaybackService
    {
        void InitializeAudio(string url);
    }
}
