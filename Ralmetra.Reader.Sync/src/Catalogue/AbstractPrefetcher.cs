/*
 * Keeps a window of consecutive catalogue pages in a buffer that a background thread fills, and
 * serves those pages through the indexer. A read enters the indexer under downloadLock and calls
 * the subclass prefetch. Prefetch uses initPrefetch to decide whether the buffer can answer; if
 * not, it hands a worker thread to startPrefetch, and the caller blocks until the first page
 * arrives or the download ends. Errors the worker records are rethrown to the caller only when the
 * buffer ends up empty. downloadLock guards the buffer, flags and page index, and Monitor.Wait and
 * Pulse on it hand control between caller and worker.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.Sync.Catalogue
{
    public abstract class AbstractPrefetcher
    {
        protected AbstractPrefetcher(int pagesBuffered, int itemsOnPage, bool autoRefresh)
        {
            BufferCapacity = pagesBuffered;
            ItemsOnPage = itemsOnPage;
            AutoRefresh = autoRefresh;
        }

        protected internal void clear()
        {
            lock (downloadLock)
            {
                Buffer.Clear();
            }
        }

        #region bufor
        protected internal abstract int BufferCount { get; }
        protected internal int BufferCapacity { get; protected set; }

        protected abstract IList Buffer { get; }

        /**
         * first page downloaded to buffer
         */
        protected int firstPageInBuffer = -1;

        /// <summary>
        /// The buffered range is firstPageInBuffer up to, but not including, firstPageInBuffer +
        /// BufferCount. For example, first page 4 with 3 pages covers pages 4, 5 and 6. An empty
        /// buffer never matches, whatever firstPageInBuffer holds.
        /// </summary>
        public bool IsPageInBuffer(int page)
        {
            int n = BufferCount;
            return n > 0 && page >= firstPageInBuffer && page < firstPageInBuffer + n;
        }

        /**
         * page downloading thread should lock on this object before accessing
         * its internal/not synchronized fields
         */
        protected readonly Object downloadLock = new Object();
        #endregion

        #region content
        protected int currPage;
        public int CurrentPage
        {
            get { lock (downloadLock) { return currPage; } }
            set { lock (downloadLock) { currPage = value; } }
        }

        public int ItemsOnPage { get; protected set; }
        #endregion

        #region auto refresh
        protected internal bool AutoRefresh { get; protected set; }

        /// <summary>
        /// DateTime ticks are 100 ns, so 100000000 ticks is 10 s, and times 60 gives 600 s.
        /// </summary>
        protected const long AUTO_REFRESH_PERIOD = 100000000L * 60;//10 minut
        protected DateTime? lastRefresh;

        protected virtual bool ShouldRefresh
        {
            get
            {
                // A null lastRefresh counts as due, so the first read always downloads when auto
                // refresh is on.
                return AutoRefresh && (!lastRefresh.HasValue || DateTime.Now.Ticks - lastRefresh.Value.Ticks >= AUTO_REFRESH_PERIOD);
            }
        }
        #endregion

        /// <summary>
        /// Returns true when the buffer can serve the page as it is. Otherwise it marks a download
        /// as running, clears the no-data flag and stored errors, and returns false, so the caller
        /// must start a worker. It first waits out any running download, so two workers never fill
        /// the buffer at once. When a refresh is due, a buffered page is still used if wifi is
        /// disabled.
        /// </summary>
        protected bool initPrefetch(int page)
        {
            lock (downloadLock)
            {
                while (downloadInProgress)
                {
                    Monitor.Wait(downloadLock);
                }

                if (!ShouldRefresh)
                {
                    if (IsPageInBuffer(page))
                        return true;
                }
                else if (IsPageInBuffer(page) && NotConnected)
                {
                    return true;
                }
                downloadInProgress = true;
                noData = false;
                catalogueCommEx = null;
                communicationEx = null;
            }
            return false;
        }

        protected bool downloadInProgress = false;

        protected bool noData = false;
        protected ProtocolException catalogueCommEx = null;
        protected Exception communicationEx = null;

        protected bool NotConnected
        {
            get
            {
                // Only a Disabled wifi state counts as not connected; other states allow a
                // download.
                return Native.Platform.Instance.WifiConnection.WifiState == WifiState.Disabled;
            }
        }

        /// <summary>
        /// The worker must take downloadLock to add a page, so starting it while holding the lock
        /// means its first Pulse cannot come before this Wait. The loop ends on the first buffered
        /// page or on the PulseAll sent when the download finishes. lastRefresh is set even if the
        /// download fails; the indexer clears it again when the buffer stays empty.
        /// </summary>
        protected void startPrefetch(Thread prefetcher)
        {
            prefetcher.IsBackground = true;
            lock (downloadLock)
            {
                prefetcher.Start();
                while (BufferCount == 0 && downloadInProgress)
                {
                    Monitor.Wait(downloadLock); //started
                }
                lastRefresh = DateTime.Now;
            }
        }
        public ACatalogueNewResponse this[int page]
        {
            get
            {
                lock (downloadLock)
                {
                    // prefetch may call Monitor.Wait, which releases downloadLock fully even
                    // though this lock is re-entered.
                    prefetch(page);
                    // An empty buffer with noData set means the server reported no items, so null
                    // is returned without an error. Otherwise the next read is forced to download
                    // again, then a protocol error is rethrown as is, or another error is wrapped
                    // in an IOException with a localized message.
                    if (BufferCount == 0)
                    {
                        if (!noData)
                        {
                            lastRefresh = null; //next time will try to connect
                            if (catalogueCommEx != null)
                                throw catalogueCommEx;
                            if (communicationEx != null)
                                throw new IOException(IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(communicationEx), communicationEx);
                            return null;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    currPage = page;
                    // The page is offset from the first buffered page; page 6 with first page 4
                    // reads Buffer[2].
                    return Buffer[page - firstPageInBuffer] as ACatalogueNewResponse;
                }
            }
        }

        /// <summary>
        /// Implementations call initPrefetch, return if it reports true, and otherwise pass a
        /// filling thread to startPrefetch.
        /// </summary>
        protected abstract void prefetch(int page);
    }
}
