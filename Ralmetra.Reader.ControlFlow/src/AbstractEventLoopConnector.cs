/*
 * Registers a set of handlers and providers with an event loop; registerAll adds the handlers
 * first, then the providers.
 */
namespace Ralmetra.Reader.ControlFlow
{
    public abstract class AbstractEventLoopConnector
    {
        protected abstract void registerHandlers(MainEventLoop evLoop);
        protected abstract void registerProviders(MainEventLoop evLoop);

        public void registerAll(MainEventLoop evLoop)
        {
            registerHandlers(evLoop);
            registerProviders(evLoop);
        }
    }
}
