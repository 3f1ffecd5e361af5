/*
 * Turns book metadata into cover download requests for the download manager and exposes the
 * manager's finished-download stream. The public Enqueue skips books with no cover URL or an
 * already stored cover, then pushes a new item through a subject. The constructor subscribes the
 * private Enqueue to that subject. That method starts the manager on first use and skips items the
 * manager reports as already queued. StopDownload clears the queue, then waits for it to empty.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Storage;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Utils.Client.Extensions;

namespace Ralmetra.Kindle.Common.Download
{
	public class CoverDownloadService : ICoverDownloadService
	{
		private readonly IBooksStorage _booksStorage;
		private readonly ICoverDownloadManager _coverDownloadManager;

		public CoverDownloadService(IBooksStorage booksStorage, ICoverDownloadManager coverDownloadManager)
		{
			_booksStorage = booksStorage ?? throw new ArgumentNullException(nameof(booksStorage));
			_coverDownloadManager = coverDownloadManager ?? throw new ArgumentNullException(nameof(coverDownloadManager));

			// Field initializers run before the constructor body, so the subject declared below is
			// already created here.
			_coverDownloadRequestsStream.Subscribe(Enqueue);
		}

		private readonly ISubject<CoverDownloadItem> _coverDownloadRequestsStream = new Subject<CoverDownloadItem>();

		private void Enqueue(CoverDownloadItem downloadItem)
		{
			if (downloadItem == null)
				return;

			this.LogDebug($"Enqueue started {nameof(downloadItem)}={downloadItem}");

			// The manager is started lazily by the first request, not by the constructor.
			if (!_coverDownloadManager.IsStarted)
			{
				this.LogDebug($"Enqueue starting service");
				_coverDownloadManager.Start();
			}

			// Duplicate detection relies entirely on the manager's HasItemInQueue check.
			if (!_coverDownloadManager.HasItemInQueue(downloadItem))
			{
				this.LogDebug($"Enqueue enqueue {nameof(downloadItem)}={downloadItem}");
				_coverDownloadManager.Enqueue(downloadItem);
			}
			else
			{
				this.LogDebug($"Enqueue {nameof(downloadItem)}={downloadItem} already in queue");
			}
		}

		public void Enqueue(BookMeta publication, int priority = 0)
		{
			if (string.IsNullOrWhiteSpace(publication.RemoteCoverUrl))
				return;

			// A stored cover means nothing is downloaded, so no item is ever emitted on
			// CoverDownloadedStream for this book.
			if (_booksStorage.CoverIsStored(publication.Id))
				return;

			try
			{
				// new Uri throws UriFormatException for a malformed URL. The request is then
				// logged and dropped, and no item reaches the subject.
				var item = new CoverDownloadItem(publication.Id, new Uri(publication.RemoteCoverUrl), _booksStorage.GetCoverPath(publication.Id), priority);
				_coverDownloadRequestsStream.OnNext(item);
			}
			catch (UriFormatException ex)
			{
				this.LogReport(ex, $"coverUrl={publication.RemoteCoverUrl}");
			}
		}

		public IObservable<CoverDownloadItem> CoverDownloadedStream => _coverDownloadManager.ItemDownloadFinishedStream();

		public void StopDownload()
		{
			// Pending items are cleared before the blocking wait begins.
			_coverDownloadManager.ClearQueue();
			_coverDownloadManager.WaitForEmptyQueue();
		}
	}
}
