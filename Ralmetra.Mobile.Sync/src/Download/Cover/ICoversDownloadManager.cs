using Daltevan.DownloadManager;
using System;

namespace Ralmetra.Mobile.Sync.Download.Cover;

public interface ICoversDownloadManager : IDownloadManager<CoverDownloadItem>
{
    /// <summary>
    /// A method, so each call may return its own stream.
    /// </summary>
    IObservable<CoverDownloadItem> ItemDownloadFinishedStream();

    /// <summary>
    /// Items cancelled, failed, or taken out of the queue before they were downloaded.
    /// </summary>
    IObservable<CoverDownloadItem> ItemDownloadFailedStream();
}
