/*
 * Queues cover downloads for publications and lets callers wait for a playback cover. The public
 * enqueue methods only push a CoverDownloadItem onto a subject; the constructor subscribes Enqueue
 * to it through RunInTaskObserveOnTask, and Enqueue starts the shared ICoversDownloadManager on
 * first use and skips items it already holds. Completion is read back from the manager's finished
 * and failed streams. One instance is built lazily from the IoC container.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Optional.Linq;

namespace Ralmetra.Mobile.Sync.Download.Cover;

internal class CoverDownloadService : ICoverDownloadService
{
	public static ICoverDownloadService Instance => Lazy.Value;

	const int DownloadCheckDelayMs = 200;

	public void EnqueueMiniature(IPublication publication)
	{
		publication.CoverUrl.MatchSome(coverUrl =>
		{
			// A cover already on disk is not queued again.
			if (_publicationFileService.CoverFileExists(publication)) return;

			try
			{
				var item = new CoverDownloadItem(CoverType.Miniature, publication.LocalId, new Uri(coverUrl),
					_publicationFileService.GetCoverAbsolutePath(publication), 0);
				_coverDownloadRequestsStream.OnNext(item);
			}
			catch (UriFormatException ex)
			{
				this.LogReport(ex, $"coverUrl={coverUrl}");
			}
		});
	}

	public IObservable<CoverDownloadItem> CoverDownloadedStream => _coversDownloadManager.ItemDownloadFinishedStream();

	public void StopDownload()
	{
		// Pending items are cleared first, then the call blocks until the manager reports an empty
		// queue.
		_coversDownloadManager.ClearQueue();
		_coversDownloadManager.WaitForEmptyQueue();
	}

	/// <summary>
	/// False when there is no playback cover URL, the file already exists, or the URL is not a
	/// valid URI; true means the item was pushed for queueing, not that it has downloaded.
	/// </summary>
	public bool EnqueuePlaybackCover(IPublication publication)
	{
		return publication.PlaybackCoverUrl
			.Where(_ => !_publicationFileService.PlaybackCoverFileExists(publication))
			.Match(coverUrl => EnqueuePlaybackCover(publication, coverUrl), () => false);
	}

	private bool EnqueuePlaybackCover(IPublication publication, string coverUrl)
	{
		try
		{
			var item = new CoverDownloadItem(CoverType.PlaybackCover, publication.LocalId, new Uri(coverUrl),
				_publicationFileService.GetPlaybackCoverAbsolutePath(publication), 100);
			_coverDownloadRequestsStream.OnNext(item);
			return true;
		}
		catch (UriFormatException ex)
		{
			this.LogReport(ex, $"coverUrl={coverUrl}");
			return false;
		}
	}

	public async Task DownloadPlaybackCover(Guid publicationId)
	{
		var downloadCompleted = false;
		
		// Subscribed before the item is queued, so a finish or failure that fires at once is still
		// seen; both onNext and onError set the flag, and the subscription is disposed when the
		// method returns.
		using var localSubscription = CoverDownloadedStream
			.Merge(_coversDownloadManager.ItemDownloadFailedStream())
			.Where(x => x.IsPlaybackCover && x.PublicationId == publicationId)
			.Subscribe(_ => { downloadCompleted = true; }, 
				_ => { downloadCompleted = true; });
		
		// Returns without polling when the publication does not exist or nothing was queued, since
		// no event for it would end the loop.
		if (!_realmFactory.WhenExists<IPublication, bool>(
			    publicationId,
			    (publication, _) => EnqueuePlaybackCover(publication),
			    () => false))
		{
			return;
		}

		// Polls every 200 ms and has no timeout; it ends only when the finished or the failed
		// stream emits for this publication, or errors.
		do
		{
			await Task.Delay(TimeSpan.FromMilliseconds(DownloadCheckDelayMs));
		} while (!downloadCompleted);
	}


	private CoverDownloadService(IContainer container)
	{
		_publicationFileService = container.Resolve<IPublicationFileService>();
		_coversDownloadManager = container.Resolve<ICoversDownloadManager>();
		_realmFactory = container.Resolve<IRealmFactory>();

		_coverDownloadRequestsStream
			.RunInTaskObserveOnTask()
			.Subscribe(Enqueue);
	}

	/// <summary>
	/// Null items are dropped; an item for which HasItemInQueue is true is only logged, not queued
	/// a second time.
	/// </summary>
	private void Enqueue(CoverDownloadItem downloadItem)
	{
		if (downloadItem == null)
		{
			return;
		}

		this.LogDebug($"Enqueue started downloadItem={downloadItem}");

		if (!_coversDownloadManager.IsStarted)
		{
			this.LogDebug("Enqueue starting service");
			_coversDownloadManager.Start();
		}

		if (!_coversDownloadManager.HasItemInQueue(downloadItem))
		{
			this.LogDebug($"Enqueue enqueue downloadItem={downloadItem}");
			_coversDownloadManager.Enqueue(downloadItem);
		}
		else
		{
			this.LogDebug($"Enqueue downloadItem={downloadItem} already in queue");
		}
	}

	private static readonly Lazy<ICoverDownloadService> Lazy =
		new(() => new CoverDownloadService(IoCContainer.Instance));

	/// <summary>
	/// Hand-off point between the public enqueue methods and Enqueue.
	/// </summary>
	private readonly ISubject<CoverDownloadItem> _coverDownloadRequestsStream = new Subject<CoverDownloadItem>();
	private readonly IPublicationFileService _publicationFileService;
	private readonly ICoversDownloadManager _coversDownloadManager;
	private readonly IRealmFactory _realmFactory;
}
