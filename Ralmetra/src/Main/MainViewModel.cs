using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Events.MainView;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Main
{
    /// <summary>
    /// The main screen's view model: tells the app each time the main screen is reached (the
    /// handlers waiting for it, such as the resolver sync, start from that), shows the tab that the
    /// main screen tabs service asks for (with its parameters) or that going back returns to, and
    /// reports each shown tab to the tabs controller, which also takes the back press.
    /// </summary>
    public class MainViewModel : ApplicationLifecycleAwareViewModel, IBackNavigationAware
    {
        private readonly IMainScreenTabsController _tabsController;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private MainScreenTab _currentTab;
        private Option<INavigationParameters> _currentTabParameters;
        private bool _backNavInProgress;

        public MainViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            var tabsService = container.Resolve<IMainScreenTabsService>();
            _tabsController = container.Resolve<IMainScreenTabsController>();
            _subscriptions.Add(tabsService.TabRequestsStream.ObserveOnUI().Subscribe(OnTabRequested));
            _subscriptions.Add(tabsService.TabBackNavigationStream.ObserveOnUI().Subscribe(tab => ShowTab(tab, true)));
        }

        /// <summary>
        /// The shown tab; set by the view when the user picks a tab.
        /// </summary>
        public MainScreenTab CurrentTab
        {
            get => _currentTab;
            set
            {
                if (SetProperty(ref _currentTab, value))
                {
                    _tabsController.OnCurrentTabChanged(value, _backNavInProgress);
                }
            }
        }

        /// <summary>
        /// What the last request handed the tab it showed.
        /// </summary>
        public Option<INavigationParameters> CurrentTabParameters
        {
            get => _currentTabParameters;
            private set => SetProperty(ref _currentTabParameters, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            MainViewEvents.NavigatedToMainView.Publish();
        }

        public bool OnBackButtonPressed() => _tabsController.GoBack();

        public override void Destroy()
        {
            _subscriptions.Dispose();
            base.Destroy();
        }

        private void OnTabRequested(TabNavigationRequest request)
        {
            CurrentTabParameters = request.NavigationParameters;
            ShowTab(request.Target, false);
        }

        private void ShowTab(MainScreenTab tab, bool backNavInProgress)
        {
            _backNavInProgress = backNavInProgress;
            CurrentTab = tab;
            _backNavInProgress = false;
        }
    }
}
