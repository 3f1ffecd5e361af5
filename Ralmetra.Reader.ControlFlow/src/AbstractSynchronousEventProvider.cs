/*
 * Base for a provider that sends an event of type E and gets a result of type R back on the
 * calling thread. It turns error results into R through handleError and quit results into a
 * QuitException.
 */
using Ralmetra.Reader.ControlFlow.Events;

namespace Ralmetra.Reader.ControlFlow
{
    public abstract class AbstractSynchronousEventProvider<E, R> : EventResultListener<E> where E : class, IApplicationEventWithResult where R : AEventResult
    {
        private readonly object eventLock = new object();

        protected ApplicationError error = null;
        private bool eventHandled = false;

        protected abstract R handleError(EventResultError err);

        protected abstract void interpretEventResult(R result);

        /// <summary>
        /// Runs interpretEventResult only when the event carries a result. Then, even if that
        /// throws, it marks the event handled and pulses eventLock.
        /// </summary>
        public override void eventHandleFinished(E evnt)
        {
            lock (eventLock)
            {
                try
                {
                    IApplicationEventWithResult ev = evnt;
                    if (evnt != null && ev != null && ev.Result != null)
                    {
                        R res = ev.Result as R;
                        interpretEventResult(res);
                    }
                }
                finally
                {
                    eventHandled = true;
                    System.Threading.Monitor.Pulse(eventLock);
                }
            }
        }

        /// <summary>
        /// Needs ProcessEvent to be set, which registration with the event loop does. A result that
        /// is neither an error nor an R becomes null before it is stored on the event and
        /// interpreted.
        /// </summary>
        protected virtual R SendAndWait(E ev)
        {
            AEventResult result = ProcessEvent(ev);

            if (result is QuitAppResult) throw new QuitException();

            R outcome = null;
            if (result is EventResultError) { outcome = handleError(result as EventResultError); }
            else outcome = result as R;

            ev.Result = outcome;
            eventHandleFinished(ev);
            return outcome;
        }

        public new HandleApplicationEventDelegate<IApplicationEvent> PushEvent { get; set; }
    }
}
