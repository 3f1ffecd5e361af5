/*
 * Starts automatic download for an audiobook by local and remote id, and streams notifications
 * when audio is not ready.
 */
using Ralmetra.Core.AudioPlayer.Services.Player;

namespace Ralmetra.Player
{
    public interface IAudioAutoDownloadService
    {
        void StartAutoDownload(Guid audiobookLocalId, long remoteAudioId);

        IObservable<AudioNotReadyNotification> AudioNotReadyStream { get; }
    }
}
