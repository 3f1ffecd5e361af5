/*
 * Declares navigation-aware view models that also hear app resume and sleep; entersBackground
 * defaults to false.
 */
using Prism.Navigation;

namespace Ralmetra.ViewModels
{
    public interface IAppStateAwareViewModel: INavigationAware
    {
        void OnResume();
        void OnSleep(bool entersBackground = false);
    }
}
