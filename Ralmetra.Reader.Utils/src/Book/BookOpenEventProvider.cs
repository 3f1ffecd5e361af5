/*
 * Raises the document-opened event for a book and blocks the caller until it is marked handled,
 * then turns a failed result into an exception. The shared openResult and eventHandled are reset
 * under eventLock before firing, so a result left by an earlier event cannot be read for this one.
 */
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Mobile.I18n;
using System.Threading;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Reader.Utils.Book
{
    public class BookOpenEventProvider : AbstractEventProvider
    {
        public void fireEpubOpeningEvent(VersionInfo issue)
        {
            DocumentOpenedEvent ev = new DocumentOpenedEvent(this, issue, null);
            lock (eventLock)
            {
                openResult = null;
                eventHandled = false;
                fireEvent(ev);

                // If fireEvent has not already set eventHandled, the thread sleeps on eventLock
                // and rechecks after each Pulse, so a wake-up without the flag set keeps waiting.
                while (!eventHandled)
                {
                    Monitor.Wait(eventLock);
                }
            }

            if (openResult != null && openResult.Status == EventResultStatus.STATUS_EXCEPTION)
            {
                throw new System.Exception(
                    string.Format(StringResources.err_unable_to_open, issue.DocumentName),
                    openResult.Exception
                    );
            }
        }
    }
}
