using System;

namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Defines properties of an event that can be sent to event handlers.
	/// </summary>
	public interface IApplicationEvent {
		string StackTrace { get; }

		/// <summary>
		/// Records which handler touched this event and the result it returned.
		/// </summary>
		void Trace(IEventHandler handler, AEventResult result);

		void Trace(IEventHandler handler, string msg);
		EventType Type { get; }
		EventScope Scope { get; }
		EventArgs Argument { get; }
		IEventProvider Sender { get; }
		string ChainName { get; }
	}

	/// <summary>
	/// Event that carries a result back to its sender.
	/// </summary>
	public interface IApplicationEventWithResult : IApplicationEvent {
		/// <summary>
		/// Gets or sets the result of event handling for this event.
		/// </summary>
		AEventResult Result { get; set; }
	}

	public interface IApplicationEvent<A> : IApplicationEvent
		where A : EventArgs {
		/// <summary>
		/// Hides the base EventArgs property with the typed argument.
		/// </summary>
		new A Argument { get; }
	}

	/// <summary>
	/// Repeats IApplicationEvent so the hidden members of both levels stay reachable.
	/// </summary>
	public interface IApplicationEvent<A, R> : IApplicationEvent<A>, IApplicationEvent, IApplicationEventWithResult
		where A : EventArgs
		where R : AEventResult {
		/// <summary>
		/// Hides the base Result with a typed result; both views refer to the same event.
		/// </summary>
		new R Result { get; set; }
	}

	public delegate void HandleApplicationEventDelegate<T>(T ev) where T : IApplicationEvent;
	/// <summary>
	/// Unlike the void delegate, this one returns the handling result to its caller.
	/// </summary>
	public delegate AEventResult HandleSyncApplicationEventDelegate<T>(T ev) where T : IApplicationEvent;
}
