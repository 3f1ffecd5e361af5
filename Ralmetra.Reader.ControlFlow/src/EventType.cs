namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Describes type of <see cref="AEvent">AEvent</see>.
	/// </summary>
	public enum EventType {
		/// <summary>
		/// Underlying values follow declaration order, so new types belong at the end.
		/// </summary>
		Any,
		Browsing,
		Activation,
		Synchronization,
		Network,
		Settings,
		Documents,
		Plugin,
		UserAction,
		Chained
	} ;
}
