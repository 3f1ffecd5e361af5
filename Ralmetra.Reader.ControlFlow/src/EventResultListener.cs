/*
 * Provider base that forwards the loop's untyped completion callback to a typed one. The event is
 * cast with as, so a null event or an event of another type arrives as null.
 */
namespace Ralmetra.Reader.ControlFlow
{
    public abstract class EventResultListener<E> : IEventResultListener<E>
        where E : class, IApplicationEventWithResult
    {
        public abstract void eventHandleFinished(E result);

        public HandleApplicationEventDelegate<IApplicationEvent> PushEvent { get; set; }
        void IEventProvider.eventHandleFinished(IApplicationEvent result) { eventHandleFinished(result as E); }
        public HandleSyncApplicationEventDelegate<IApplicationEvent> ProcessEvent { get; set; }
    }
}
