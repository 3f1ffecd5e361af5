/*
 * Resolves local path strings for a document's audio files and cover; the two file overloads
 * accept either the core AudioTocItem or the stored AudioTocDto.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public interface IAudioFileProvider
    {
        string GetPathForAudioFile(IVersionInfo doc, AudioTocItem toc);
        string GetPathForAudioFile(IVersionInfo doc, TableOfContent.AudioTocDto toc);
        string GetCoverPath(IVersionInfo doc);
    }
}
