/*
 * A sample pairs a cover image URI with one audio file.
 */
namespace Ralmetra.Core.AudioPlayer.Model;

public interface IAudioSampleModel
{
    Uri CoverUri { get; }

    public IAudioFileModel File { get; }
}
