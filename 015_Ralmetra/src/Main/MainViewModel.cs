using System;
using Ralmetra.Events.MainView;
using Ralmetra.Mobile.IoC;
using Ralmetra.ViewModels;
using Prism.Navigation;

namespace Ralmetra.Main
{
    /// <summary>
    /// The main screen's view model: tells the app each time the main screen is reached (the
    /// handlers waiting for it, such as the resolver sync, start from that). Its tabs come with
    /// the main screen tabs service.
    /// </summary>
    public class MainViewModel : ApplicationLifecycleAwareViewModel
    {
        public MainViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            MainViewEvents.NavigatedToMainView.Publish();
        }
    }
}
