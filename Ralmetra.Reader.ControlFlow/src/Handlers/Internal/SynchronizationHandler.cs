/*
 * Maintains the SynchronizationInProgress flag in the shared ApplicationState from the SyncState
 * carried by each synchronization event.
 */
using Ralmetra.Reader.Db;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Core.Comm;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
    /// <summary>
    /// Handler of synchornization events
    /// </summary>
    class SynchronizationHandler : AbstractInternalHandler<SyncEvent, AEventResult>
    {
        protected internal override AEventResult doHandle(SyncEvent ev, ApplicationState state)
        {

            SyncState rcd = ev.NextState;
            // While idle, only Client_Begin starts a run; every other state is ignored.
            if (!state.SynchronizationInProgress)
            {
                if (rcd == SyncState.Client_Begin)
                {
                    state.SynchronizationInProgress = true;
                }
            }
            else
            {

                // During a run, Delete, Error or Solved ends it. For example, Begin then Solved
                // gives true then false, and a second Begin mid-run changes nothing.
                switch (rcd)
                {
                    case SyncState.Client_SendingDocuments_Delete:
                    case SyncState.Client_SendingDocuments_Error:
                    case SyncState.Solved:

                        state.SynchronizationInProgress = false;
                        break;
                }
            }
            return null;
        }

		public override bool handlesType(EventType type)
		{
			return (type == EventType.Synchronization);
		}
    }
}
