using Ralmetra.Core.AudioPlayer.Services;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// Opens a downloaded audio file for the player: the audio downloads store the chapter files
    /// as they come, so the stream is the file itself, read-only and shared with a running download.
    /// </summary>
    public class AudioDecoderService : IAudioDecoderService
    {
        public Stream Open(string filePath)
        {
            return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
