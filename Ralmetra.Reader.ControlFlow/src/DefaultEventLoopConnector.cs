/*
 * Built-in wiring used by the MainEventLoop constructor: it registers the five internal handlers
 * listed below and no providers.
 */
using Ralmetra.Reader.ControlFlow.Handlers.Internal;

namespace Ralmetra.Reader.ControlFlow
{
    class DefaultEventLoopConnector : AbstractEventLoopConnector
    {
        protected override void registerHandlers(MainEventLoop evLoop)
        {
            // A handler whose name is already registered is skipped with a warning, so repeated
            // calls add nothing.
            evLoop.registerEventHandler(new DocumentOpenHandler());
            evLoop.registerEventHandler(new DocumentCloseEventHandler());
            evLoop.registerEventHandler(new ActivationHandler());
            evLoop.registerEventHandler(new DeactivationHandler());
            evLoop.registerEventHandler(new SynchronizationHandler());
        }

        protected override void registerProviders(MainEventLoop evLoop)
        {
        }
    }
}
