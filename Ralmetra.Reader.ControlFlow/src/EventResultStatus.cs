namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Result status of event handling that indicates the result of the handle operation.
	/// </summary>
	/// <see cref="AEventResult"/>
	public enum EventResultStatus {

		/// <summary>
		/// Indicates that next event handler should take care of current event instance.
		/// </summary>
		Continue,

		/// <summary>
		/// Indicates that event was successfully handled.
		/// </summary>
		Success,

		/// <summary>
		/// Indicates that event handling failed.
		/// </summary>
		Failed,

		/// <summary>
		/// Indicates that event was not handled at all.
		/// </summary>
		Unhandled,

		/// <summary>
		/// Handling goes on elsewhere; the loop tries the next handler.
		/// </summary>
		Processing,
		/// <summary>
		/// Handling failed with an exception (the result's Exception).
		/// </summary>
		STATUS_EXCEPTION = Failed
	}
}
