/*
 * Handler for app-URL open events, with Init and Reset entry points.
 */
namespace Ralmetra.Handlers
{
    public interface IOpenAppUrlEventsHandler
    {
        void Init();

        void Reset();
    }
}
