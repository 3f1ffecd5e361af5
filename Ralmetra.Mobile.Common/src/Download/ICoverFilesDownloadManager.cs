/*
 * Extends a generic download manager for cover items with an enqueue that goes to the top of the
 * queue and a stream of finished downloads.
 */
using Daltevan.DownloadManager;
using System;

namespace Ralmetra.Mobile.Common.Download
{
    public interface ICoverFilesDownloadManager : IDownloadManager<CoverFileDownloadItem>
    {
        void EnqueueOnTop(CoverFileDownloadItem item);

        IObservable<CoverFileDownloadItem> ObserveOnItemDownloadFinished();
    }
}
