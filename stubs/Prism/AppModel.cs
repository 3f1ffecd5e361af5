// Stands in for Prism's app-model, container-registry and platform-initializer contracts
// (Prism.AppModel, Prism.Ioc, Prism).
using System;

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}

namespace Prism.Ioc
{
    /// <summary>
    /// The registry a platform initializer fills; the app's own container (Ralmetra.Mobile.IoC)
    /// stands behind it.
    /// </summary>
    public interface IContainerRegistry
    {
    }
}

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry);
    }
}
