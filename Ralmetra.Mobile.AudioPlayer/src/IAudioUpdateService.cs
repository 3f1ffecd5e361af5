/*
 * Single cleanup operation for audio files of trashed ebooks, returning nothing.
 */
namespace Ralmetra.Mobile.AudioPlayer
{
    public interface IAudioUpdateService
    {
        void DeleteAudioFilesForTrashedEbooks();
    }
}
