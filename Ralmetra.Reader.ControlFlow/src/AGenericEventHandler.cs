/*
 * Base for handlers that accept one event class. handle passes an event of type E to doHandle and
 * returns null for any other event, which the event loop treats as no answer before moving to the
 * next handler.
 */
using System.Diagnostics;

namespace Ralmetra.Reader.ControlFlow
{
    public abstract class AGenericEventHandler<E, R> : IEventHandler
        where E : IApplicationEvent
        where R : AEventResult
    {
        protected internal abstract R doHandle(E ev, ApplicationState state);

        public abstract ushort Priority { get; }
        [DebuggerStepThrough]
        public AEventResult handle(IApplicationEvent ev, ApplicationState state)
        {
            if (ev is E) return doHandle((E)ev, state);
            return null;
        }
        public abstract bool handlesType(EventType type);
        public abstract bool handlesScope(EventScope scope);
        public abstract bool handlesChain(string chainName);
    }
}
