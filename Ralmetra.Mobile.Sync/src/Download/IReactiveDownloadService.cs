/*
 * Common surface of the download services: typed download info events using an ApplicationError
 * subtype, a signal when the queue empties, queued ids as a set of Guids, and an IsDownloading
 * flag.
 */
using Ralmetra.Mobile.Sync.Errors;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Ralmetra.Mobile.Sync.Download;

public interface IReactiveDownloadService<TE, T>
    where TE : ApplicationError
    where T : DownloadItem
{
    IObservable<DownloadInfo<TE, T>> DownloadEventStream { get; }

    IObservable<Unit> DownloadQueueEmptyStream { get; }

    ISet<Guid> DownloadQueue { get; }

    ISet<Guid> GetProcessingQueue();

    bool IsDownloading { get; }
}
