/*
 * Provides two abstract bases that fix an event's Scope to Internal: one without a typed result
 * and one with result type R. Also declares SyncEvent, an internal Synchronization-type event
 * carrying its sender and the next SyncState.
 */
using System;
using Ralmetra.Core.Comm;

namespace Ralmetra.Reader.ControlFlow.Events
{
    /// <summary>
    /// Internal handlers accept only the Internal scope, so they see events derived from these
    /// bases.
    /// </summary>
    public abstract class AbstractInternalEvent<A> : AbstractBaseEvent<A> where A : EventArgs
    {
        public override EventScope Scope
        {
            get { return EventScope.Internal; }
        }
    }

    public abstract class AbstractInternalEvent<A, R> : AbstractBaseEvent<A, R> where A : EventArgs where R : AEventResult
    {
        public override EventScope Scope
        {
            get { return EventScope.Internal; }
        }
    }
}

namespace Ralmetra.Reader.ControlFlow.Events.Internal
{
	/// <summary>
	/// Event informing about incomming sync event
	/// </summary>
    public class SyncEvent : AbstractInternalEvent<EventArgs>
    {
        public SyncEvent(IEventProvider provider, SyncState state)
            : base()
        {
            this.Sender = provider;
			this.NextState = state;
        }

		/// <summary>
		/// State that app have to handle next
		/// </summary>
		public SyncState NextState { get; internal set; }

		public override EventType Type
		{
			get { return EventType.Synchronization; }
		}
    }
}
