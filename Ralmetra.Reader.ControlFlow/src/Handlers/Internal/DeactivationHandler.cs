using Ralmetra.Reader.Db;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Reader.ControlFlow.Events.Internal;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
    /// <summary>
    /// Handler of deactivation event.
    /// </summary>
    class DeactivationHandler : AbstractInternalHandler<DeactivationEvent, AEventResult>
    {
		/// <summary>
		/// Any state other than Ended marks deactivation as running; activation events are left
		/// to ActivationHandler.
		/// </summary>
		protected internal override AEventResult doHandle(DeactivationEvent ev, ApplicationState state)
		{
			state.DeactivationInProgress = (DeactivationEvent.DeactivationState.Ended != ev.State);
			return null;
		}
		
		/// <summary>
		/// Deactivation events also report Activation, so both event classes match this filter.
		/// </summary>
		public override bool handlesType(EventType type)
		{
			return (type == EventType.Activation);
		}
    }
}
