/*
 * Downloads cover images into temporary files, moves them into place and reports each outcome on
 * its own stream. The base manager drives the per-item hooks: OnItemDownloadStarted creates the
 * destination folder, OnStreamReceived opens a write stream on the item's temp file and stores it
 * in _openStreams by SourceUri, OnStreamChunkRead appends each chunk, and OnItemDownloadFinished
 * closes the stream, converts the file and moves it to DestinationFileName. Cancel, error, queue
 * removal and any failure while finishing emit the item on the failed stream, so waiters on either
 * stream get an answer.
 */
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using static Ralmetra.Mobile.Sync.Events.Downloads;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Optional;
using Log = Ralmetra.Mobile.Common.Extensions.Log;

namespace Ralmetra.Mobile.Sync.Download.Cover;

internal class CoversDownloadManager : BaseFileDownloadManager<CoverDownloadItem>, ICoversDownloadManager
{
	public CoversDownloadManager(IContainer container)
		: base(new PriorityQueueManager<CoverDownloadItem, int>())
	{
		if (container == null)
			throw new ArgumentNullException(nameof(container));

		_storageManager = container.Resolve<IExtendedStorageManager>();
		_coverConverter = container.Resolve<ICoverConverter>();
	}

	public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
	{
		try
		{
			if (e.DownloadItem is CoverDownloadItem coverDownloadItem)
			{
				// The indexer throws KeyNotFoundException when no stream was stored for this URI,
				// for example after OnStreamReceived failed; the catch below rethrows it so the
				// base manager sees the failure.
				_openStreams[coverDownloadItem.SourceUri].Write(e.ChunkBuffer, 0, e.ChunkLength);
			}
		}
		catch (Exception ex)
		{
			this.LogWarning($"{nameof(OnStreamChunkRead)} exception: {ex}");
			throw;
		}

		return Task.CompletedTask;
	}

	protected override IDownloadStreamReceiver<CoverDownloadItem> OnDownloadStreamRequested(CoverDownloadItem downloadItem)
	{
		// One receiver serves every item; it holds no per-item state.
		return _streamReceiver;
	}

	protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<CoverDownloadItem> e)
	{
		try
		{
			var item = e.DownloadItem;
			Log.DebugInfo(this, $"{nameof(OnItemDownloadStarted)} {nameof(item.SourceUri)}={item.SourceUri}");
			System.IO.Path.GetDirectoryName(item.DestinationFileName)
				.SomeNotNull()
				.MatchSome(outputDir =>
				{
					if (_storageManager.DirectoryExists(outputDir)) return;

					Log.DebugInfo(this, "OnItemDownloadStarted creating directory " + outputDir);

					_storageManager.CreateDirectory(outputDir);
				});
		}
		catch (Exception ex)
		{
			this.LogReport(ex, $"{nameof(OnItemDownloadStarted)} exception");
		}
	}

	protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
	{
		try
		{
			if (e.DownloadItem is not CoverDownloadItem coverDownloadItem)
			{
				return;
			}

			Log.DebugInfo(this, $"{nameof(OnStreamReceived)} {nameof(coverDownloadItem.SourceUri)}={coverDownloadItem.SourceUri}");

			var stream = _storageManager.OpenFileWrite(coverDownloadItem.TempDestinationFileName);
			// Errors here are logged and swallowed, so no stream is stored and the first chunk
			// write fails instead; a full disk is logged as an error rather than reported.
			_openStreams.TryAdd(coverDownloadItem.SourceUri, stream);
		}
		catch (Exception ex) when (ex.IsDiskFullException())
		{
			this.LogError($"{nameof(OnStreamReceived)} exception", ex);
		}
		catch (Exception ex)
		{
			this.LogReport(ex, $"{nameof(OnStreamReceived)} exception");
		}
	}

	protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<CoverDownloadItem> e)
	{
		try
		{
			var item = e.DownloadItem;
			Log.DebugInfo(this, $"{nameof(OnItemDownloadFinished)} {nameof(item.SourceUri)}={item.SourceUri}");

			CloseFileStream(item);

			// Any cover already at the destination is removed before the new file is moved there.
			_storageManager.TryDeleteFile(item.DestinationFileName);

			var convertedTempDestinationFileName =
				_coverConverter.Convert(item.TempDestinationFileName).GetAwaiter().GetResult();

			// The size logged is that of the unconverted temp file.
			var fileSize = _storageManager.FileSize(item.TempDestinationFileName);
			Log.DebugInfo(this, $"{nameof(OnItemDownloadFinished)} moving {convertedTempDestinationFileName} " +
								$"to {item.DestinationFileName}, {fileSize} B");

			_storageManager.MoveFileWithStreams(convertedTempDestinationFileName, item.DestinationFileName);

			// Convert returns the temp path itself when it did not convert; otherwise the temp
			// file is still there after the move. Example: cover.tmp is converted to conv_cover,
			// conv_cover is moved, then cover.tmp is deleted.
			if (convertedTempDestinationFileName != item.TempDestinationFileName)
			{
				_storageManager.TryDeleteFile(item.TempDestinationFileName);
			}

			// Listeners are told only after the file is in its final location; a failure above is
			// told on the failed stream instead.
			_onItemDownloadFinishedSubject.OnNext(item);

			CoverDownloaded.Publish(item);
		}
		catch (Exception ex)
		{
			this.LogReport(ex, $"{nameof(OnItemDownloadFinished)} exception");
			_onItemDownloadFailedSubject.OnNext(e.DownloadItem);
		}
	}
	
	private void CloseFileStream(IDownloadItem item)
	{
		// TryRemove lets the finish, cancel and error paths all call this, with only the first
		// caller disposing the stream.
		if (_openStreams.TryRemove(item.SourceUri, out var stream))
		{
			try
			{
				stream.Dispose();
			}
			catch (Exception ex)
			{
				this.LogError("CloseFileStream dispose exception", ex);
			}
		}
	}

	protected override void OnItemDownloadCancelled(DownloadManagerItemEventArgs<CoverDownloadItem> e)
	{
		HandleCancelOrError(e.DownloadItem);
	}

	protected override void OnItemDownloadError(DownloadManagerItemErrorEventArgs<CoverDownloadItem> e)
	{
		HandleCancelOrError(e.DownloadItem);
	}

	/// <summary>
	/// caller receives the name of the calling override, OnItemDownloadCancelled or
	/// OnItemDownloadError, for the log line.
	/// </summary>
	private void HandleCancelOrError(CoverDownloadItem downloadItem,
		[System.Runtime.CompilerServices.CallerMemberName] string caller = "")
	{
		try
		{
			downloadItem.SomeNotNull().MatchSome(item =>
			{
				this.LogDebug($"{caller} {nameof(item.SourceUri)}={item.SourceUri}");
				CloseFileStream(item);

				// The partial temp file is discarded; DestinationFileName is left as it was.
				_storageManager.TryDeleteFile(item.TempDestinationFileName);
				_onItemDownloadFailedSubject.OnNext(item);
			});
		}
		catch (Exception ex)
		{
			this.LogReport(ex, $"{caller} exception");
		}
	}

	protected override void OnQueueItemRemoved(DownloadManagerQueueItemRemovedEventArgs<CoverDownloadItem> e)
	{
		// Removal from the queue counts as a failure, so waiters such as DownloadPlaybackCover
		// stop polling.
		_onItemDownloadFailedSubject.OnNext(e.DownloadItem);
	}

	public IObservable<CoverDownloadItem> ItemDownloadFinishedStream()
	{
		// AsObservable hides the subject, so subscribers cannot push items into it.
		return _onItemDownloadFinishedSubject.AsObservable();
	}

	public IObservable<CoverDownloadItem> ItemDownloadFailedStream()
	{
		return _onItemDownloadFailedSubject.AsObservable();
	}

	private readonly IExtendedStorageManager _storageManager;
	private readonly ICoverConverter _coverConverter;

	/// <summary>
	/// Keyed by SourceUri, so chunk writes and closing find an item's stream from its URI alone.
	/// </summary>
	private readonly ConcurrentDictionary<Uri, System.IO.Stream> _openStreams = new();
	private readonly CoverHttpStreamReceiver _streamReceiver = new();
	private readonly ISubject<CoverDownloadItem> _onItemDownloadFinishedSubject = new Subject<CoverDownloadItem>();
	private readonly ISubject<CoverDownloadItem> _onItemDownloadFailedSubject = new Subject<CoverDownloadItem>();
}
