using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Kindle.Utils.Client
{
	/// <summary>
	/// Event handling hub
	/// </summary>
	public static class EventsHub
	{
		/// <summary>
		/// One subject exists per closed generic type, so subscribers receive only events published
		/// with exactly the same static type T.
		/// </summary>
		internal static class EventHub<T>
		{
			internal static Subject<T> Stream { get; } = new Subject<T>();
		}

		/// <summary>
		/// Publish event
		/// </summary>
		/// <typeparam name="T">Event type</typeparam>
		/// <param name="event">Event object to publish</param>
		public static void Publish<T>(this T @event)
		{
			// T is inferred from the static type at the call site, so publishing a derived object
			// through a base-typed variable reaches base-type subscribers only.
			EventHub<T>.Stream.OnNext(@event);
		}

		/// <summary>
		/// Get stream of subscribed events
		/// </summary>
		/// <typeparam name="T">Event type</typeparam>
		/// <returns>Observable stream of events</returns>
		public static IObservable<T> EventsStream<T>()
		{
			// AsObservable hides the Subject so callers can only subscribe, never push or complete
			// the shared stream.
			return EventHub<T>.Stream.AsObservable();
		}
	}
}
