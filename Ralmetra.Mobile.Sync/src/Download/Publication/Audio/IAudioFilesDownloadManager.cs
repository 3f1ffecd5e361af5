/*
 * A reactive download manager for audio files that can also rebuild its queue from a new list of
 * files, returning an optional result.
 */
using Daltevan.DownloadManager;
using Optional;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

public interface IAudioFilesDownloadManager : IReactiveDownloadManager<AudioFileDownloadItem>
{
    Option<ReorganizeQueueResult> ReorganizeQueue(IEnumerable<AudioFileDownloadItem> filesToDownload);
}
