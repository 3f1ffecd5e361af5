namespace Ralmetra.Handlers
{
    /// <summary>
    /// An app-wide event handler: registered in the container under IHandleEvent (each under its
    /// own name) and created by EventHandlers.Init, after which it handles its events until the
    /// app ends.
    /// </summary>
    public interface IHandleEvent
    {
    }

    /// <summary>
    /// An IHandleEvent for the events of type T.
    /// </summary>
    public interface IHandleEvent<in T> : IHandleEvent, System.IDisposable
    {
    }
}
