using System;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.ControlFlow.Events.Internal
{
	/// <summary>
	/// Event showing, that application is going to be deactivated
	/// </summary>
    public class DeactivationEvent : AbstractInternalEvent<EventArgs>
    {
        /// <summary>
        /// Deactivation reports two phases, mirroring ActivationState.
        /// </summary>
        public enum DeactivationState
        {
		    /// <summary>
            /// Deactivation is starting
            /// </summary>
            Started,
            /// <summary>
            /// Deactivation is finished
            /// </summary>
            Ended
        }

        public DeactivationState State
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns Activation, not a deactivation type, so type filtering alone cannot tell this
        /// event apart from ActivationEvent.
        /// </summary>
        public override EventType Type
        {
            get { return EventType.Activation; }
        }

        public DeactivationEvent(DeactivationState state) : base()
        {
            State = state;
        }
    }
}
