namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Defines base implementation for event handler. It is used for reflection technic to avoid type safe warning.
	/// </summary>
	public interface IEventHandler {

		/// <summary>
		/// Handles the specified event.
		/// </summary>
		/// <param name="ev">The event that will be handled.</param>
		/// <param name="state">Application workflow state at the time of event creation.</param>
		/// <returns>
		/// <see cref="AEventResult"/> object with result of the handle operation.
		/// </returns>
		AEventResult handle(IApplicationEvent ev, ApplicationState state);
		
		/// <summary>
		/// Priority for ordering handlers of the same event; a ushort cannot be negative.
		/// </summary>
		ushort Priority { get; }
		
		/// <summary>
		/// Gets a value indicating whether this instance handles event of specified <see cref="EventType"/>.
		/// </summary>
		/// <param name="type">Type of event.</param>
		/// <returns>True if handles; otherwise false.</returns>
		bool handlesType(EventType type);

		/// <summary>
		/// Gets a value indicating whether this instance handles event of specified <see cref="EventScope"/>.
		/// </summary>
		/// <param name="scope">event scope</param>
		/// <returns>True if handles; otherwise false.</returns>
		bool handlesScope(EventScope scope);
		
		/// <summary>
		/// A handler is offered an event only when its type, scope and chain checks all pass.
		/// </summary>
		bool handlesChain(string chainName);
	}

	/// <summary>
	/// Defines contract for event handlers that processes specific type of event.
	/// </summary>
	/// <typeparam name="E">Parameter that defines the type of processed event.</typeparam>
	/// <typeparam name="R">Parameter that defines the type of event result.</typeparam>
	public interface IEventHandler<E, R> : IEventHandler where E : IApplicationEvent where R : AEventResult {

		/// <summary>
		/// Handles the specified event.
		/// </summary>
		/// <param name="ev">The event that will be handled.</param>
		/// <param name="state">Application workflow state at the time of event creation.</param>
		/// <returns>
		/// <see cref="AEventResult"/> object with result of the handle operation.
		/// </returns>
		R handle(E ev, ApplicationState state);
	}
}
