using Ralmetra.Reader.Db;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Reader.ControlFlow.Events.Internal;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
    /// <summary>
    /// Handler of deactivation event.
    /// </summary>
    class DeactivationHandler : AbstractInternalHandler<ActivationEvent, AEventResult>
    {
		/// <summary>
		/// Takes ActivationEvent, not DeactivationEvent, so activation phases also drive the
		/// deactivation flag.
		/// </summary>
		protected internal override AEventResult doHandle(ActivationEvent ev, ApplicationState state)
		{
			state.DeactivationInProgress = (ActivationEvent.ActivationState.Ended != ev.State);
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
