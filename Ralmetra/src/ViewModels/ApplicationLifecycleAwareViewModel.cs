using Ralmetra.Navigation;
using Prism.AppModel;
using Prism.Navigation;

namespace Ralmetra.ViewModels
{
    /// <summary>
    /// A view model that is active while its screen is shown and the app is in the foreground:
    /// navigating to it or resuming the app makes it active, navigating away or sleeping makes it
    /// inactive.
    /// </summary>
    public abstract class ApplicationLifecycleAwareViewModel : ViewModelBase, IApplicationLifecycleAware, IActiveAware
    {
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            OnBecomeActive();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            OnBecomeInactive();
            base.OnNavigatedFrom(parameters);
        }

        public virtual void OnResume() => OnBecomeActive();

        public virtual void OnSleep() => OnBecomeInactive();

        public virtual void OnBecomeActive()
        {
        }

        public virtual void OnBecomeInactive()
        {
        }
    }
}
