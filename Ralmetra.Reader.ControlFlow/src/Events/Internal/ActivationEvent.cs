using System;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.ControlFlow.Events.Internal
{

	/// <summary>
	/// Event showing, that application is going to be activated
	/// </summary>
    public class ActivationEvent : AbstractInternalEvent<EventArgs>
    {
        /// <summary>
        /// Activation reports two phases, so handlers can tell whether work is still running
        /// (Started) or complete (Ended).
        /// </summary>
        public enum ActivationState
        {
            /// <summary>
            /// Activation is started, resources still locked, devicetoken may be unavaible.
            /// </summary>
            Started,
            /// <summary>
            /// Activation is finished
            /// </summary>
            Ended
        }

        /// <summary>
        /// Required for binary reader. Won't be used.
        /// </summary>
        [Obsolete("only for reflection", true)]
        public ActivationEvent(): base()
        {

        }


        /// <summary>
        /// Set once by the public constructor; the parameterless constructor leaves it at Started,
        /// the enum default.
        /// </summary>
        public ActivationState State
        {
            get;
            protected set;
        }


        /// <summary>
        /// Deactivation events report this same type, so handlers filtering on Activation receive
        /// both.
        /// </summary>
        public override EventType Type
        {
            get { return EventType.Activation; }
        }

        public ActivationEvent(ActivationState state) : base()
        {
            State = state;
        }
    }
}
