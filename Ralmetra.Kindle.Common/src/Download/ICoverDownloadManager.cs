using System;
using Daltevan.DownloadManager;

namespace Ralmetra.Kindle.Common.Download
{
    public interface ICoverDownloadManager : IDownloadManager<CoverDownloadItem>
    {
        /// <summary>Each cover once it stands at its final path.</summary>
        IObservable<CoverDownloadItem> ItemDownloadFinishedStream();
    }
}
