/*
 * Untyped handler taking object, plus a contravariant typed variant that still exposes the untyped
 * Handle.
 */
namespace Ralmetra.Handlers
{
    public interface ISingleEventHandler
    {
        void Handle(object @event);
    }

    public interface ISingleEventHandler<in T> : ISingleEventHandler
    {
        void Handle(T @event);
    }
}
