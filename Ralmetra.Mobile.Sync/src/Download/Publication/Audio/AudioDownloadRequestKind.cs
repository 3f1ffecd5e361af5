/*
 * Internal kinds of audio download request: a single chapter, from an index onward, or all
 * chapters.
 */
namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

enum AudioDownloadRequestKind
{
    DownloadSingle,
    FromIndex,
    DownloadAll
}
