/*
 * Declares a service that opens a file path as a Stream.
 */
using System.IO;

namespace Ralmetra.Core.AudioPlayer.Services
{
    public interface IAudioDecoderService
    {
        Stream Open(string filePath);
    }
}
