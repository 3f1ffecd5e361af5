/*
 * Keeps a buffer of catalogue search result pages for AbstractPrefetcher, one ItemResponseNew per
 * page. prefetch empties the buffer and, holding downloadLock, fetches up to BufferCapacity
 * consecutive pages from the requested one, pulsing the lock as pages arrive, then records
 * lastRefresh. Errors are stored in fields or logged rather than thrown. The Search instance
 * passed in is shared and has its paging, language and user fields rewritten on each fetch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Ralmetra.Mobile.Common;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class CatalogueInfoPrefetcher : AbstractPrefetcher
	{
		protected internal override int BufferCount { get { return buffer.Count; } }

		protected override IList Buffer { get { return buffer; } }
		
		public SearchRequest Search { get; private set; }
		public bool IsUnlimited { get; set; }

		public CatalogueInfoPrefetcher(int pagesBuffered, int itemsOnPage, SearchRequest search) : this(pagesBuffered, itemsOnPage, search, false) { }

		protected List<ItemResponseNew> buffer = new List<ItemResponseNew>();
		
		public CatalogueInfoPrefetcher(int pagesBuffered, int itemsOnPage, SearchRequest search, bool autoRefresh) :
			base(pagesBuffered, itemsOnPage, autoRefresh)
		{
			Search = search;
		}

		/// <summary>
		/// Replaces the search and restarts at page 0 with an empty buffer.
		/// </summary>
		public void UpdateSearch(SearchRequest req)
		{
			Search = req;
			buffer.Clear();
			CurrentPage = 0;
		}

		/// <summary>
		/// Keeps the current search but empties the buffer and goes back to page 0.
		/// </summary>
		public void UpdateSearch()
		{
			buffer.Clear();
			CurrentPage = 0;
		}

		public ItemResponseNew Next()
		{
			return this[CurrentPage + 1];
		}

		public ItemResponseNew Prev()
		{
			return this[CurrentPage - 1];
		}

		/// <summary>
		/// Gives a typed view of the page that the base indexer returns.
		/// </summary>
		public new ItemResponseNew this[int page]
		{
			get { return (ItemResponseNew)base[page]; }
		}

		private void doPrefetch(int page)
		{
			try
			{
				var conn = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);

				firstPageInBuffer = page;

				// Offset counts items, not pages: with page 2 and 20 items per page, i = 0 asks
				// for offset 40 and i = 1 for offset 60.
				for (var i = 0; i < BufferCapacity; i++)
				{
					Search.Offset = (i + firstPageInBuffer) * ItemsOnPage;
					Search.Limit = ItemsOnPage;
					Search.LanFilter = Config.Instance.Country;

					var resp = conn.SendNew<ItemResponseNew>(Search, CatalogueConnection.UseSsl);

					// A total of zero means the search has no results at all and is flagged by
					// noData; an empty page only ends the loop.
					if (resp.TotalItemCount == 0)
					{
						noData = true;
						break;
					}
					if (resp.ItemCount <= 0)
					{
						break;
					}

					lock (downloadLock)
					{
						buffer.Add(resp);
						Monitor.Pulse(downloadLock);
					}

					// Stops once this page reaches the end of the results: total 55, offset 40 and
					// 15 items give 0, so no further page is requested.
					if (resp.TotalItemCount - Search.Offset - resp.ItemCount <= 0)
					{
						break;
					}
				}
			}
			catch (ProtocolException ex)
			{
				// Protocol errors are kept in catalogueCommEx for the base class.
				lock (downloadLock)
				{
					catalogueCommEx = ex;
				}

				Log.Warning(this, "Protocol exception on catalogue request: {0}\r\n{1}", Search, ex);
			}
			catch (Exception ex)
			{
				// Other errors are kept in communicationEx only when the localizer has a message
				// for them; all are logged.
				if (!string.IsNullOrEmpty(IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(ex)))
				{
					lock (downloadLock)
					{
						communicationEx = ex;
					}
				}

				Log.Warning(this, "Exception on catalogue request: {0}\r\n{1}", Search, ex);
			}
			finally
			{
				lock (downloadLock)
				{
					// Runs on every exit path, so the in-progress flag is always cleared and all
					// waiters are woken.
					downloadInProgress = false;
					Monitor.PulseAll(downloadLock);
				}
			}
		}

		protected override void prefetch(int page)
		{
			// When initPrefetch returns true, nothing is fetched and the buffer is kept.
			if (initPrefetch(page)) return;

			buffer.Clear();

			Search.UserName = Config.Instance.UserName;

			// Monitor locks are reentrant, so the locks doPrefetch takes on this same thread
			// succeed while this one is held.
			lock (downloadLock)
			{
				doPrefetch(page);
				// Set after every attempt, failed ones included, since doPrefetch catches its
				// errors.
				lastRefresh = DateTime.Now;
			}
		}

	}
}
