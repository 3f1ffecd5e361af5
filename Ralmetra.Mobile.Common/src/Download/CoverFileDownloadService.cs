using System;
using System.Linq;

namespace Ralmetra.Mobile.Common.Download
{
    /// <summary>
    /// Queues cover images on the cover download manager, which starts with the first request; a
    /// cover already queued is not queued again.
    /// </summary>
    public class CoverFileDownloadService : ICoverFileDownloadService
    {
        private readonly ICoverFilesDownloadManager _downloadManager;

        public CoverFileDownloadService(ICoverFilesDownloadManager downloadManager)
        {
            _downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        }

        public void Enqueue(string sourceUrl, string destinationFile)
        {
            var item = new CoverFileDownloadItem(sourceUrl, destinationFile);
            _downloadManager.Start();
            if (!_downloadManager.HasItemInQueue(item))
            {
                _downloadManager.Enqueue(item);
            }
        }

        public bool HasUrlInQueue(string url) => _downloadManager.GetQueue().Any(item => item.SourceUri.ToString() == url || item.SourceUri.OriginalString == url);

        public IObservable<CoverFileDownloadItem> ObserveCoverDownloaded() => _downloadManager.ObserveOnItemDownloadFinished();
    }
}
