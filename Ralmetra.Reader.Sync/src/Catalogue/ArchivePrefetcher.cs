/*
 * Pages through archive issue search results on top of AbstractPrefetcher. Each download fetches
 * up to BufferCapacity pages, starting at the requested page and sending one ArchiveIssuesRequest
 * per page with its offset and limit. SearchArchive switches to another id and version by emptying
 * the buffer and forcing a refresh. Next and Prev step relative to CurrentPage, which the base
 * indexer sets on each successful read. The worker thread records no-data and errors and pulses
 * downloadLock so the waiting caller resumes.
 */
using System;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Diag;
using System.Threading;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
namespace Ralmetra.Reader.Sync.Catalogue
{
    public class ArchivePrefetcher : AbstractPrefetcher
    {
        #region bufor
        protected internal override int BufferCount
        {
            get
            {
                return buffer.Count;
            }
        }

        protected override System.Collections.IList Buffer
        {
            get
            {
                return buffer;
            }
        }
        #endregion

        #region content
        internal ArchiveIssuesRequest Search { get; private set; }
        #endregion

        #region ctor
        /// <summary>
        /// The public constructor turns auto refresh off, so buffered pages are reused until the
        /// search changes or a manual refresh is requested.
        /// </summary>
        public ArchivePrefetcher(int pagesBuffered, int itemsOnPage)
            : this(pagesBuffered, itemsOnPage, false)
        { }

        protected List<ArchiveIssuesNewResponse> buffer = new List<ArchiveIssuesNewResponse>();

        internal ArchivePrefetcher(int pagesBuffered, int itemsOnPage, bool autoRefresh)
            : base(pagesBuffered, itemsOnPage, autoRefresh)
        {
            Search = new ArchiveIssuesRequest(CatalogueConsts.CatalogueHost);
        }
        #endregion

        /// <summary>
        /// Emptying the buffer makes the next indexer read download under the new request.
        /// </summary>
        public void UpdateSearch(ArchiveIssuesRequest req)
        {
            Search = req;
            buffer.Clear();
            CurrentPage = 0;
        }

        /// <summary>
        /// A matching id and version reuse the current request and buffer. Otherwise a fresh
        /// request is built with the login and color setting, and manualRefresh forces the next
        /// read to download. The result is kept for Get, and errors from the indexer propagate to
        /// the caller.
        /// </summary>
        internal ArchiveIssuesNewResponse SearchArchive(long id, long version, int page)
        {
            if (Search.Id == id && Search.Version == version)
            {
                requested = this[page];
            }
            else
            {
                buffer.Clear();
                Search = new ArchiveIssuesRequest(CatalogueConsts.CatalogueHost)
                {
                    Id = id,
                    Version = version,
                    Login = Config.Instance.UserName,
                    IsColor = Native.Platform.Instance.ScreenProxy.IsColor
                };
                manualRefresh = true;
                requested = this[page];
            }

            return requested;
        }

        public ArchiveIssuesNewResponse Get()
        {
            return requested;
        }

        /// <summary>
        /// CurrentPage changes only on reads that return a buffered page, so a failed Next leaves
        /// the position unchanged.
        /// </summary>
        public ArchiveIssuesNewResponse Next()
        {
            return this[CurrentPage + 1];
        }

        public ArchiveIssuesNewResponse Prev()
        {
            return this[CurrentPage - 1];
        }

        public new ArchiveIssuesNewResponse this[int page]
        {
            get
            {
                return (ArchiveIssuesNewResponse)base[page];
            }
        }

        protected override void prefetch(int page)
        {
            if (initPrefetch(page))
                return;

            // downloadInProgress is already set by initPrefetch, so readers wait while the buffer
            // is refilled.
            buffer.Clear();

            if (string.IsNullOrEmpty(Search.Login))
                Search.Login = Config.Instance.UserName;

            var prefetcher = new Thread(() =>
            {
                try
                {
                    // Clearing the flag at the start of the worker makes a forced refresh apply to
                    // one download only.
                    manualRefresh = false;

                    var catalogue = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost,
                        CatalogueConsts.CataloguePort);

                    // Set on the worker before any page is added, so IsPageInBuffer sees a
                    // matching start once BufferCount is nonzero.
                    firstPageInBuffer = page;

                    for (int i = 0; i < BufferCapacity; ++i)
                    {
                        // For example, start page 3, ItemsOnPage 20 and i = 1 give offset (1 + 3)
                        // * 20 = 80 and limit 20.
                        Search.Offset = (i + firstPageInBuffer) * ItemsOnPage;
                        Search.Limit = ItemsOnPage;

                        var response = catalogue.SendNew<ArchiveIssuesNewResponse>(Search, CatalogueConnection.UseSsl);

                        // A total of zero means the search has no results, and noData lets the
                        // indexer return null without an error. A zero item count on a later
                        // offset only stops the loop.
                        if (response.TotalItemCount == 0)
                        {
                            noData = true;
                            break;
                        }
                        else if (response.ItemCount <= 0)
                        {
                            break;
                        }
                        else
                        {
                            lock (downloadLock)
                            {
                                buffer.Add(response);
                                // Wakes the caller waiting in startPrefetch as soon as the first
                                // page is available.
                                Monitor.Pulse(downloadLock); //job done
                            }
                        }

                        // Stops once this page reaches the last item; with 50 in total, offset 40
                        // and 10 items, 50 - 40 - 10 = 0 ends the loop.
                        if ((response.TotalItemCount - Search.Offset - response.ItemCount) <= 0)
                            break;
                    }
                }
                catch (ProtocolException ex)
                {
                    lock (downloadLock)
                    {
                        catalogueCommEx = ex;
                    }

                    Log.Warning(this, "Protocol exception on catalogue request: {0}\r\n{1}",
                        Search, ex);
                }
                catch (Exception e)
                {
                    // Other errors are stored only when the localizer gives them a message;
                    // otherwise an empty buffer makes the indexer return null.
                    if (!String.IsNullOrEmpty(IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(e)))
                    {
                        lock (downloadLock)
                        {
                            communicationEx = e;
                        }
                    }

                    Log.Warning(this, "Exception on catalogue request: {0}\r\n{1}",
                        Search, e);
                }
                finally
                {
                    // PulseAll wakes both the caller in startPrefetch and any reader waiting in
                    // initPrefetch.
                    lock (downloadLock)
                    {
                        downloadInProgress = false;
                        Monitor.PulseAll(downloadLock); //finished
                    }
                }
            }) { Name = "ArchivePrefetcher" };

            startPrefetch(prefetcher);
        }

        private bool manualRefresh = false;
        private ArchiveIssuesNewResponse requested;

        /// <summary>
        /// A pending manual refresh forces a download even when auto refresh is off.
        /// </summary>
        protected override bool ShouldRefresh
        {
            get
            {
                return manualRefresh || base.ShouldRefresh;
            }
        }
    }
}
