using System;
using Ralmetra.Reader.ControlFlow.Events;

namespace Ralmetra.Reader.ControlFlow
{
    /// <summary>
    /// Event handler for particular event type, working in default scope and chain
    /// </summary>
    /// <typeparam name="E">Event type</typeparam>
    /// <remarks>
    /// This class is a utility class for registering simple ApplicationEvent handlers.
    /// The handler will be automatically registered in default chain, default scope.
    /// </remarks>
    public class SimpleEventHandler<E, C> : AGenericEventHandler<E, AEventResult>
        where E : IApplicationEvent, new()
        where C : IEventConsumer<E>
    {
        /// <summary>
        /// Handler built around one consumer; type and scope matching come from a sample event, not
        /// from the consumer.
        /// </summary>
        private C consumer;
        private E evnt;
        /// <summary>
        /// Used when no priority is given; matches the fixed 100 of the internal and public
        /// handlers.
        /// </summary>
        private ushort priority = 100;
		/// <summary>
		/// Constructs object obtaining only consumer object
		/// </summary>
		/// <remarks>Constructs event object by using System.Activator.CreateInstance</remarks>
        public SimpleEventHandler(C consumer)
        {
            this.consumer = consumer;
            // A throwaway instance exists only to read Type and Scope for filtering, which is why
            // event types need a parameterless constructor.
            evnt = Activator.CreateInstance<E>();
        }
		/// <summary>
		/// Constructs object obtaining consumer object and handler priority
		/// </summary>
		/// <remarks>Constructs event object by using System.Activator.CreateInstance</remarks>
        public SimpleEventHandler(C consumer, ushort priority): this(consumer)
        {
            this.priority = priority;
        }

        protected internal override AEventResult doHandle(E ev, Reader.ControlFlow.ApplicationState state)
        {
            // Always returns null, so a consumer cannot return a result or stop the chain through
            // a value.
            consumer.Consume(ev);
            return null;
        }

        public override ushort Priority
        {
            get { return priority; }
        }

        /// <summary>
        /// implementation of basic filtering
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override bool handlesType(Ralmetra.Reader.ControlFlow.EventType type)
        {
            // Filtering is by the sample instance's Type, so events sharing a type (such as
            // activation and deactivation) reach the same handler.
            return evnt.Type.Equals(type);
        }


        public override bool handlesScope(Ralmetra.Reader.ControlFlow.EventScope scope)
        {
            return evnt.Scope.Equals(scope);
        }

        /// <summary>
        /// Accepts every chain, unlike the internal and public handlers, which take only the
        /// default (null or empty) chain.
        /// </summary>
        public override bool handlesChain(string chainName)
        {
            return true;
        }
    }

    
    /// <summary>
    /// Utility class allowing to use lambdas, anonymous methods etc to work in ApplicationEvent paradigm 
    /// </summary>
    public class CallbackEventConsumer<E> : IEventConsumer<E> where E : IApplicationEvent, new()
    {
        public CallbackEventConsumer()
        { }

        /// <summary>
        /// The action is added to EventReceived; further subscribers can be added later.
        /// </summary>
        public CallbackEventConsumer(Action<E> action)
        { EventReceived += action; }

        public event Action<E> EventReceived;


        #region IEventConsumer<E> Members

        public void Consume(E evnt)
        {
            // With no subscriber the event is dropped silently.
            if (EventReceived != null) EventReceived(evnt);
        }

        #endregion
    }

    /// <summary>
    /// Utilty class associated with the event mechanizm
    /// </summary>
    public class EventConsumers
    {
        /// <summary>
        /// Utility method setting up the event handler.
        /// </summary>
        public static SimpleEventHandler<E, C> Register<E, C>(C c)
            where E : IApplicationEvent, new()
            where C : IEventConsumer<E>
        {
            // Returns the handler so the caller can keep it; the priority overload below returns
            // nothing.
            var simEvent = new SimpleEventHandler<E, C>(c);
            MainEventLoop.AppEventLoop.registerEventHandler(simEvent);
            return simEvent;
        }

        /// <summary>
        /// Utility method setting up the event handler.
        /// </summary>
        public static void Register<E, C>(C c, ushort priority)
            where E : IApplicationEvent, new()
            where C : IEventConsumer<E>
        {
            // Registers with the given priority but returns no handle.
            MainEventLoop.AppEventLoop.registerEventHandler(new SimpleEventHandler<E, C>(c, priority));
        }

       
        /// <summary>
        /// Utility method setting up the callback.
        /// </summary>
        public static SimpleEventHandler<E, CallbackEventConsumer<E>> Register<E>(Action<E> action)
            where E : IApplicationEvent, new()
        {
            // Wraps the action in a callback consumer and registers it at the default priority.
            return EventConsumers.Register<E, CallbackEventConsumer<E>>(new CallbackEventConsumer<E>(action));
        }
    }
}
