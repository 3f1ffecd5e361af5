/*
 * Declares a call reporting a file's readiness by audio id and file index.
 */
namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public interface IAudioFileNotificationController
    {
        void AudioFileChanged(long audioId, int fileIndex, AudioFileChangeType changeType);
    }
}
