using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Store;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.Store
{
    /// <summary>
    /// The store page: the store itself, and the regulations in a browser over it. A started
    /// subscription closes the page.
    /// </summary>
    public class MainStoreViewModel : ViewModelBase, IMainStoreViewModel
    {
        private readonly IAppNavigationService _navigationService;
        private readonly CompositeDisposable _subscriptions = new();

        public MainStoreViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _navigationService = container.Resolve<IAppNavigationService>();
            StoreViewModel = container.Resolve<IStoreViewModel>();
            BrowserViewModel = container.Resolve<IBrowserActionViewModel>();
            GoBackCommand = new DelegateCommand(GoBack);

            EventsHub.EventsStream<StoreEvents.SubscriptionStarted>()
                .ObserveOnUI()
                .SelectMany(_ => _navigationService.GoBack(true))
                .Subscribe()
                .DisposeWith(_subscriptions);
            EventsHub.EventsStream<StoreEvents.OpenRegulationsRequest>()
                .ObserveOnUI()
                .Subscribe(_ => ShowRegulations())
                .DisposeWith(_subscriptions);
        }

        public string Title => StringResources.SubscriptionMenu;
        public ICommand GoBackCommand { get; }
        public IStoreViewModel StoreViewModel { get; }
        public IBrowserActionViewModel BrowserViewModel { get; }

        private bool _areRegulationsShown;

        public bool AreRegulationsShown
        {
            get => _areRegulationsShown;
            private set => SetProperty(ref _areRegulationsShown, value);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            StoreViewModel.LoadPackages(parameters.GetValue<bool>(StoreNavigationService.RestoreModeParameter));
        }

        private void ShowRegulations()
        {
            // The browser view model's navigation parameters (BrowserActionNav, LoadTargetUrlNav).
            BrowserViewModel.OnNavigatedTo(new NavigationParameters
            {
                { "BrowserAction", BrowserAction.Regulations },
                { "LoadTargetUrl", true }
            });
            AreRegulationsShown = true;
        }

        /// <summary>
        /// Back closes the regulations first, then the page.
        /// </summary>
        private void GoBack()
        {
            if (AreRegulationsShown)
            {
                AreRegulationsShown = false;
                BrowserViewModel.Clear();
                return;
            }

            _navigationService.GoBack(true).Subscribe();
        }

        public void Dispose()
        {
            _subscriptions.Clear();
            (StoreViewModel as IDisposable)?.Dispose();
            BrowserViewModel.ClearSubscriptions();
        }
    }
}
