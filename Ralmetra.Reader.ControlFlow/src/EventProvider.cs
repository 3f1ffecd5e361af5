/*
 * Minimal provider: the event loop fills both delegates on registration, and the completion
 * callback does nothing.
 */
namespace Ralmetra.Reader.ControlFlow
{
    public abstract class EventProvider : IEventProvider
    {        
        public HandleApplicationEventDelegate<IApplicationEvent> PushEvent { get; set; }
        public void eventHandleFinished(IApplicationEvent result) { }
        public HandleSyncApplicationEventDelegate<IApplicationEvent> ProcessEvent { get; set; }
    }
}
