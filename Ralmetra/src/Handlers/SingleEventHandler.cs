/*
 * Keeps one handler factory per event type and subscribes that type's event stream once at
 * registration. Every event then gets a fresh handler from the factory. A static lock serialises
 * Register and Clear.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers
{
    public static class SingleEventHandler
    {
        private static readonly IDictionary<Type, Func<ISingleEventHandler>> Handlers =
            new Dictionary<Type, Func<ISingleEventHandler>>();

        private static readonly object Sync = new object();
        private static readonly CompositeDisposable EventSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Uses EventsHub.EventsStream&lt;T&gt; as the event source.
        /// </summary>
        public static Result Register<T>(Func<ISingleEventHandler<T>> handlerFactory)
        {
            if (handlerFactory == null) throw new ArgumentNullException(nameof(handlerFactory));

            return Register(handlerFactory, EventsHub.EventsStream<T>);
        }

        public static Result Register<T>(Func<ISingleEventHandler<T>> handlerFactory,
            Func<IObservable<T>> eventStreamSource)
        {
            if (handlerFactory == null) throw new ArgumentNullException(nameof(handlerFactory));

            if (eventStreamSource == null) throw new ArgumentNullException(nameof(eventStreamSource));

            lock (Sync)
            {
                // A second registration for the same type is refused; the first factory and its
                // subscription stay in place.
                if (Handlers.TryGetValue(typeof(T), out _))
                    //ignore rejestration message
                    return Result.AlreadyRegistered;

                Handlers[typeof(T)] = handlerFactory;

                // The stream is subscribed while the lock is held, and the subscription is
                // collected so Clear can dispose it.
                eventStreamSource()
                    .Subscribe(Handle)
                    .DisposeWith(EventSubscriptions);

                return Result.Ok;
            }
        }

        /// <summary>
        /// Looks up the factory by the static type T, not the event's runtime type, and creates a
        /// new handler for every event.
        /// </summary>
        private static void Handle<T>(T data)
        {
            if (!Handlers.TryGetValue(typeof(T), out var factory)) return;

            factory().Handle(data);
        }

        public static void Clear()
        {
            lock (Sync)
            {
                Handlers.Clear();
                // CompositeDisposable.Clear disposes every stored subscription and keeps the
                // composite usable, so types can be registered again afterwards.
                EventSubscriptions.Clear();
            }
        }

        public enum Result
        {
            Ok = 0,
            AlreadyRegistered = 1
        }
    }
}
