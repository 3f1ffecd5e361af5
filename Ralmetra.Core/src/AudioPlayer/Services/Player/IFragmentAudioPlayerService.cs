/*
 * Extends the player service with audio set up from a URL string.
 */
namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public interface IFragmentAudioPlayerService : IAudioPlayerService
    {
        void InitializeAudio(string url);
    }
}
