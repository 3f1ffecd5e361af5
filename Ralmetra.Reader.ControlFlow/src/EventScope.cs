namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Specifies origin of <see cref="AEvent">AEvent</see>.
	/// </summary>
	public enum EventScope {
		/// <summary>
		/// Underlying values follow declaration order, so new scopes belong at the end.
		/// </summary>
		Internal,
		Public,
		Plugin,
		PluginTypeMarkup,
		PluginTypeQuery,
		PluginTypeSynchronization
	}
}
