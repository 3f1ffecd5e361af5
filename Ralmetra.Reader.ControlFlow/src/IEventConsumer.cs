namespace Ralmetra.Reader.ControlFlow {

	/// <summary>
	/// Define contract for event consumers.
	/// </summary>
	/// <typeparam name="E">The type of accepted event</typeparam>
	public interface IEventConsumer<E> where E : IApplicationEvent {

		/// <summary>
		/// Consumes the accepted event.
		/// </summary>
		/// <param name="evnt"></param>
		void Consume(E evnt);
	}
}
