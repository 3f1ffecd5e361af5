/*
 * Queues miniature and playback cover downloads for publications and reports finished items on
 * CoverDownloadedStream. A playback cover can also be downloaded directly by local id, and the
 * queue can be stopped.
 */
using Ralmetra.Mobile.Db.Publications.Models;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Sync.Download.Cover;

public interface ICoverDownloadService
{
    void EnqueueMiniature(IPublication publication);

    IObservable<CoverDownloadItem> CoverDownloadedStream { get; }

    void StopDownload();

    bool EnqueuePlaybackCover(IPublication publication);

    Task DownloadPlaybackCover(Guid publicationId);
}
