namespace Ralmetra.Reader.ControlFlow {
	/// <summary>
	/// Defines the contract for event providers.
	/// </summary>
	public interface IEventProvider {

		/// <summary>
		/// Pushes event into consumption pipeline.
		/// </summary>
		HandleApplicationEventDelegate<IApplicationEvent> PushEvent { set; }


		/// <summary>
		/// Process event immediately (blocking operation) .
		/// </summary>
		HandleSyncApplicationEventDelegate<IApplicationEvent> ProcessEvent { set; }

		/// <summary>
		/// Called with the event once its handling has finished.
		/// </summary>
		void eventHandleFinished(IApplicationEvent result);
	}

	public interface IEventResultListener<E> : IEventProvider where E : IApplicationEventWithResult {
		/// <summary>
		/// Typed overload of the base callback; implementers must still supply the untyped version.
		/// </summary>
		void eventHandleFinished(E result);
	}
}
