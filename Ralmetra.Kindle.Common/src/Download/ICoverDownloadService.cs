using System;
using Ralmetra.Kindle.Common.Models;

namespace Ralmetra.Kindle.Common.Download
{
    /// <summary>Downloads books' covers into the books storage, in priority order.</summary>
    public interface ICoverDownloadService
    {
        void Enqueue(BookMeta publication, int priority = 0);

        IObservable<CoverDownloadItem> CoverDownloadedStream { get; }

        void StopDownload();
    }
}
