/*
 * Downloads cover images from a priority queue and writes each one to a temporary file, then moves
 * it to its final path. OnItemDownloadStarted makes sure the destination directory exists.
 * OnStreamReceived opens a write stream on the temp file and stores it in _openStreams, keyed by
 * source URI. OnStreamChunkRead looks that stream up and appends each chunk to it. On finish, the
 * stream is closed, the temp file replaces the destination and the item is published to
 * subscribers. On cancel or error, the stream is closed and the temp file is deleted.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Daltevan.DownloadManager;

using Ralmetra.Kindle.Utils.Client.Extensions;

using Optional;

namespace Ralmetra.Kindle.Common.Download
{
	public class CoverDownloadManager : BaseFileDownloadManager<CoverDownloadItem>, ICoverDownloadManager
	{
		private readonly IStorageManager _storageManager;
		/// <summary>
		/// Holds the write streams of in-flight items, keyed by SourceUri. OnStreamReceived adds
		/// entries and CloseFileStream removes and disposes them.
		/// </summary>
		private readonly ConcurrentDictionary<Uri, Stream> _openStreams = new ConcurrentDictionary<Uri, Stream>();
		/// <summary>
		/// One receiver instance serves every item (see OnDownloadStreamRequested).
		/// </summary>
		private readonly CoverHttpStreamReceiver _streamReceiver = new CoverHttpStreamReceiver();
		/// <summary>
		/// Emits an item only after its file has been moved into place. Subscribers reach it
		/// through ItemDownloadFinishedStream.
		/// </summary>
		private readonly ISubject<CoverDownloadItem> _onItemDownloadFinishedSubject = new Subject<CoverDownloadItem>();

		public CoverDownloadManager()
			: base(new PriorityQueueManager<CoverDownloadItem, int>()) => _storageManager = new StorageManager();

		public override Task OnStreamChunkRead(FileDownloadManagerItemChunkReadEventArgs e)
		{
			try
			{
				if (e.DownloadItem is CoverDownloadItem item)
				{
					// The indexer throws KeyNotFoundException when no stream was registered for
					// this URI, for example if opening the temp file failed in OnStreamReceived.
					_openStreams[item.SourceUri].Write(e.ChunkBuffer, 0, e.ChunkLength);
				}
			}
			catch (Exception ex)
			{
				this.LogWarning($"{nameof(OnStreamChunkRead)} exception: {ex}");
				// Unlike the other handlers, this one rethrows, so the download manager sees chunk
				// write failures.
				throw;
			}

			return Task.CompletedTask;
		}

		protected override IDownloadStreamReceiver<CoverDownloadItem> OnDownloadStreamRequested(CoverDownloadItem downloadItem) => _streamReceiver;

		protected override void OnItemDownloadStarted(DownloadManagerItemEventArgs<CoverDownloadItem> e)
		{
			try
			{
				var item = e.DownloadItem;
				this.LogDebug($"{nameof(OnItemDownloadStarted)} {nameof(item.SourceUri)}={item.SourceUri}");

				// GetDirectoryName returns null for a root or null path, and SomeNotNull then
				// skips directory creation.
				Path.GetDirectoryName(item.DestinationFileName).SomeNotNull().MatchSome(outputDir =>
				{
					if (_storageManager.DirectoryExists(outputDir))
						return;

					this.LogDebug($"{nameof(OnItemDownloadStarted)} creating directory " + outputDir);
					_storageManager.CreateDirectory(outputDir);
				});
			}
			catch (Exception ex)
			{
				this.LogReport(ex, $"OnItemDownloadStarted exception");
			}
		}

		protected override void OnStreamReceived(FileDownloadManagerItemStreamReceivedEventArgs e)
		{
			try
			{
				if (!(e.DownloadItem is CoverDownloadItem item))
					return;

				this.LogDebug($"{nameof(OnStreamReceived)} {nameof(item.SourceUri)}={item.SourceUri}");

				// Writing to the temp path means the destination only ever receives a complete
				// file via the move in OnItemDownloadFinished.
				var outputStream = _storageManager.OpenFileWrite(item.TempDestinationFileName);
				_openStreams.TryAdd(item.SourceUri, outputStream);
			}
			catch (Exception ex)
			{
				this.LogReport(ex, $"OnStreamReceived exception");
			}
		}

		protected override void OnItemDownloadFinished(DownloadManagerItemEventArgs<CoverDownloadItem> e)
		{
			try
			{
				var item = e.DownloadItem;
				this.LogDebug($"{nameof(OnItemDownloadFinished)} {nameof(item.SourceUri)}={item.SourceUri}");

				// The stream must be disposed before the move so the temp file is flushed and no
				// longer held open.
				CloseFileStream(item);

				// File.Move(string, string) throws if the destination already exists, so any old
				// cover is deleted first.
				if (File.Exists(item.DestinationFileName))
				{
					File.Delete(item.DestinationFileName);
				}

				File.Move(item.TempDestinationFileName, item.DestinationFileName);
				// Not reached if the move throws, so subscribers only see covers that are actually
				// on disk.
				_onItemDownloadFinishedSubject.OnNext(item);
			}
			catch (Exception ex)
			{
				this.LogReport(ex, $"OnItemDownloadFinished exception");
			}
		}

		private void CloseFileStream(IDownloadItem item)
		{
			// TryRemove makes repeated calls, or calls for items that never got a stream, do
			// nothing.
			if (_openStreams.TryRemove(item.SourceUri, out var outputStream))
			{
				try
				{
					outputStream.Dispose();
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
		/// CallerMemberName fills caller with the calling handler's name, so the logs show whether
		/// the item was cancelled or failed.
		/// </summary>
		private void HandleCancelOrError(CoverDownloadItem downloadItem, [CallerMemberName]string caller = "")
		{
			try
			{
				downloadItem.SomeNotNull().MatchSome(item =>
				{
					this.LogDebug($"{caller} {nameof(item.SourceUri)}={item.SourceUri}");
					CloseFileStream(item);

					// The stream is closed above before this delete, so the temp file is released
					// first.
					if (File.Exists(item.TempDestinationFileName))
					{
						_storageManager.DeleteFile(item.TempDestinationFileName);
					}
				});
			}
			catch (Exception ex)
			{
				this.LogReport(ex, $"{caller} exception");
			}
		}

		public IObservable<CoverDownloadItem> ItemDownloadFinishedStream() => _onItemDownloadFinishedSubject.AsObservable();
	}
}
