/*
 * Keeps ActivationInProgress in the shared ApplicationState in step with each Activation-type
 * event it handles. The flag is true until an event with State Ended arrives.
 */
using Ralmetra.Reader.Db;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Reader.ControlFlow.Events.Internal;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
    /// <summary>
    /// Handler of activation event
    /// </summary>
    class ActivationHandler : AbstractInternalHandler<ActivationEvent, AEventResult>
    {        
        protected internal override AEventResult doHandle(ActivationEvent ev, ApplicationState state)
        {
            // Started sets true and Ended sets false; StateMachine.cleanup also clears this flag
            // on any move to HOME.
            state.ActivationInProgress = (ActivationEvent.ActivationState.Ended != ev.State);
            return null;
        }
		
		public override bool handlesType(EventType type)
		{
			return (type == EventType.Activation);
		}
    }
}
