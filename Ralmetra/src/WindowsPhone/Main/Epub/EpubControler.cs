/*
 * Tracks the EPUB container open for reading and fires book open and close events around it.
 * LoadEpub stores the container and its HTML wrapper; when given a document version, it also fires
 * the open event and switches to the EPUB or paper screen. Dispose releases the container and
 * fires the close event if an open event was fired. One lock guards the container, the wrapper and
 * the flags, and once Dispose has run, further loads are refused.
 */
using System;

using Ralmetra.Core.Comm;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Utils.Book;

namespace Ralmetra.WindowsPhone.Main.Epub
{

    public class EpubControler : IDisposable
    {
        #region Construction

        public EpubControler(IBookReviewInvitation reviewHandler)
        {
            this.reviewHandler = reviewHandler;
        }

        #endregion

        #region EPUB handling

        IBookReviewInvitation reviewHandler;
        IChapterHtmlWrapper processor = null;

        public IChapterHtmlWrapper HtmlProcessor
        {
            get
            {
                lock (loadLock)
                {
                    return processor;
                }
            }
        }

        public IPageCountEstimator PagesEstimator
        {
            get
            {
                lock (loadLock)
                {
                    return container != null ? container.Estimator : null;
                }
            }
        }

        private EpubContainer container = null;
        private bool openEventFired = false;
        private DateTime? lastIssueAccessOnLoad = null;

        /// <summary>
        /// Guards container, processor, canLoad and openEventFired across threads.
        /// </summary>
        private readonly object loadLock = new object();
        private bool canLoad = true;

        public EpubContainer Container
        {
            get
            {
                lock (loadLock)
                {
                    return container;
                }
            }
        }

        /// <summary>
        /// Returns false once Dispose has run. The wrapper is set on the container and kept for
        /// HtmlProcessor. A null issue loads without any event or screen change.
        /// </summary>
        public bool LoadEpub(EpubContainer container, VersionInfo issue, IChapterHtmlWrapper wrapper)
        {
            lock (loadLock)
            {
                if (!canLoad)
                    return false;

                this.container = container;
                container.SetHtmlProcessor(processor = wrapper);

                if (issue != null)
                {
                    var p = new BookOpenEventProvider();
                        p.fireEpubOpeningEvent(issue);
                    openEventFired = true;
                    // Kept so that Dispose can tell whether the document's last-access time moved
                    // while it was open.
                    lastIssueAccessOnLoad = issue.LastAccess;
                 
                    // Any IsEpub value other than false selects the EPUB screen; false selects
                    // PAPER.
                    ApplicationState.Current.goToScreen(
                        false != issue.DocumentCategory.IsEpub
                        ? ApplicationScreen.EPUB
                        : ApplicationScreen.PAPER);
                }
                return true;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the first part runs under the lock, and the close event fires after the lock is
        /// released. Nothing fires when no container was loaded or no open event was fired.
        /// </summary>
        public void Dispose()
        {
            lock (loadLock)
            {
                canLoad = false;

                if (container == null)
                    return;

                container.Dispose();
                container = null;

                if (!openEventFired)
                    return;
            }

            var issue = ApplicationState.Current.CurrentDocumentVersion;
            if (issue != null)
            {
                // Compares the current document's LastAccess with the value saved at load, and the
                // close event is told whether it changed.
                var isChanged = lastIssueAccessOnLoad != issue.LastAccess;

                var p = new BookCloseEventProvider();
                    p.FireEpubClosingEvent(reviewHandler, isChanged);
            }
        }

        #endregion
    }
}
