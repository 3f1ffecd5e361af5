/*
 * Runs one catalogue item download on a background thread and reports the outcome both by polling
 * and through an event. Start clears the finished flag and the error under downloadLock before the
 * thread runs. getDownloadStatus therefore reads IN_PROGRESS until the thread's finally block sets
 * finished under the same lock and raises OnDownloadCompleted with the error, the sample flag and
 * the id. DownloadAudioItem runs an audio download through SyncManager on the thread pool and does
 * not touch this state.
 */
using System;
using System.Threading;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Utils.Diag;
using System.Threading.Tasks;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class DownloadHandler
	{
		DetailedItemNewResponse details;
		readonly bool isSample;
		readonly bool detailsGiven;
		readonly object downloadLock = new object();
		public event System.Action<Exception, bool, long> OnDownloadCompleted;

		public DownloadHandler()
		{
			
		}
		
		public DownloadHandler(DetailedItemNewResponse details, bool isSample)
		{
			if (details == null) {
				throw new ArgumentNullException("details");
			}

			this.details = details;
			this.isSample = isSample;
			this.detailsGiven = true;
		}

		bool finished;
		Exception downloadError;

		public Exception DownloadError {
			get {
				return downloadError;
			}
		}

		public void Start(DetailedItemNewResponse item)
		{
			// Only the id and version come from item. The download itself uses the handler's
			// details field, which is given at construction or fetched in Start.
			Start(item.Id, item.BookVersion);
		}

		public async Task DownloadAudioItem(long audioId)
		{
			await Task.Run(() => SyncManager.Instance.DownloadAudio(audioId));
		}

		public void Start(long id, long ver)
		{
			var t = new Thread(() =>
			{
				try
				{
					// Built without details, the handler fetches them on every Start for the
					// requested id.
					if (!detailsGiven)
					{
						var retriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
						details = retriever.GetDetails(id, null);

					}
					// If the details still cannot be found, nothing downloads and an error is set,
					// so the status reads FAILED.
					if (details != null)
					{
						Log.Verbose(this, "starting download of new item, id = {0}", details.Id);
						SyncManager.Instance.downloadFromCatalogue(details, isSample, id, ver);
					}
					else
					{
						throw new InvalidOperationException("Item details not found, id = " + id);
					}
				}
				catch (Exception e)
				{
					Log.Warning(this, "Unable to download item {0}[{1}] from catalogue: {2}",
								details == null ? string.Empty : details.Title, id, e);
					downloadError = e;
				}
				finally
				{
					lock (downloadLock)
					{
						finished = true;
						if(OnDownloadCompleted != null)
							OnDownloadCompleted(downloadError, isSample, id);
					}
				}
			})
			{
				Name = "sync",
				IsBackground = true,
			};

			// The thread starts while the lock is held, so its finally block cannot set finished
			// until this reset is done. If the reset ran after the start without the lock, a fast
			// failure could be turned back to IN_PROGRESS.
			lock (downloadLock)
			{
				finished = false;
				downloadError = null;
				t.Start();
			}
		}

		public TransactionStatus getDownloadStatus()
		{
			lock (downloadLock)
			{
				if (!finished) return TransactionStatus.IN_PROGRESS;
				if (downloadError == null) return TransactionStatus.SUCCESS;
				return TransactionStatus.FAILED;
			}
		}
	}
}
