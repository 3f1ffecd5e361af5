/*
 * Fires application events and blocks until they are handled. AbstractEventProvider registers
 * itself with the application event loop when constructed and unregisters on Dispose. fireEvent
 * runs an event through ProcessEvent and rethrows any error carried by the result, while
 * eventHandleFinished records the outcome and wakes the waiting caller through eventLock.
 * BookCloseEventProvider closes the current document this way, then switches to the library screen
 * and may ask the reader to rate the book.
 */
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using static Ralmetra.Reader.ControlFlow.MainEventLoop;
using System;

namespace Ralmetra.Reader.Utils.Book
{
    public abstract class AbstractEventProvider : IEventProvider
    {
        protected AEventResult openResult;
        protected bool eventHandled = false;
        /// <summary>
        /// Guards eventHandled and openResult, and is the monitor that eventHandleFinished pulses.
        /// </summary>
        protected readonly object eventLock = new object();

        protected AbstractEventProvider()
        {
            AppEventLoop.registerEventProvider(this);
        }

        public HandleApplicationEventDelegate<IApplicationEvent> PushEvent
        {
            get;
            set;
        }

        public HandleSyncApplicationEventDelegate<IApplicationEvent> ProcessEvent
        {
            get;
            set;
        }

        protected void fireEvent(IApplicationEvent ev)
        {
            // A null result counts as success; only an exception or an EventResultError on the
            // result is rethrown to the caller.
            AEventResult r = ProcessEvent(ev);

            if (r != null && r.Exception != null)
                throw r.Exception;

            if (r is EventResultError)
                throw (r as EventResultError).Error;
        }

        public void eventHandleFinished(IApplicationEvent ev)
        {
            lock (eventLock)
            {
                this.eventHandled = true;
                // Events without a result leave openResult null.
                this.openResult = ev is IApplicationEventWithResult ? (ev as IApplicationEventWithResult).Result : null;
                System.Threading.Monitor.Pulse(eventLock);
            }
        }

        public void Dispose()
        {
            AppEventLoop.stopEventProvider(this);
        }
    }

    public class BookCloseEventProvider : AbstractEventProvider
    {
        /// <summary>
        /// Two hours is lowest boundary for asking about book rate
        /// </summary>
        private const long MIN_SECONDS_SPEND = 7200;

        /// <summary>
        /// 95% of book needs to be read at least once to ask user
        /// </summary>
        private const int MIN_PROGRESS = 95;

        public void FireEpubClosingEvent(IBookReviewInvitation reviewHandler, bool allowAutoSync)
        {
            if (ApplicationState.Current.CurrentDocumentVersion == null)
                throw new Exception("not epub is opened");

            var version = ApplicationState.Current.CurrentDocumentVersion;
            DocumentClosedEvent ev = new DocumentClosedEvent(this, version)
            { 
                StartAutoSync = allowAutoSync,
            };

            lock (this.eventLock)
            {
                this.eventHandled = false;
                // The event is fired while eventLock is held. A completion from another thread
                // therefore blocks in eventHandleFinished until Wait releases the lock, so it
                // cannot pulse before anyone waits. A completion on this thread re-enters the lock
                // and sets the flag before the loop checks it.
                fireEvent(ev);

                // Loops to guard against spurious wakeups. eventHandled is reset before each
                // firing, so every call on the same instance waits for its own event.
                while (!eventHandled)
                {
                    System.Threading.Monitor.Wait(eventLock);
                }
            }

            ApplicationState.Current.goToScreen(ApplicationScreen.LIBRARY);

            if (reviewHandler != null && !version.IsPlatformExtension && !version.IsManual)
            {
                reviewHandler.BookWasOpen = true;
                if (version.DocumentCategory.IsEpub)
                {
                    // Both thresholds must pass. Progress 95 with 7201 seconds spent shows the
                    // invitation, but exactly 7200 seconds does not, because time is compared
                    // strictly and progress inclusively.
                    if (!version.UserRating.HasValue
                        && !version.IsSample
                        && !version.Document.IsLocalOnly
                        && version.Progress >= MIN_PROGRESS
                        && version.TotalTimeSpent > MIN_SECONDS_SPEND)
                    {
                        reviewHandler.ShowBookRateInvitation(version);
                    }
                }
            }
        }

    }
}
