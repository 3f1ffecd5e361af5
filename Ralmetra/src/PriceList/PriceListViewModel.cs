using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Store;
using Ralmetra.Events;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Store;
using Ralmetra.ViewModels;

namespace Ralmetra.PriceList
{
    /// <summary>
    /// The catalogue's price list in a web view: opened through the catalogue's sign-in page with
    /// the account's data posted and a redirect to the price list. The page's script asks for the
    /// payment of a plan (OPEN_PAYMENT_PATH): where the app is distributed through the store, the
    /// store screen (billing) takes the purchase, else the payment page opens in the in-app browser.
    /// IsActivating is set while a store purchase is being processed.
    /// </summary>
    public class PriceListViewModel : ViewModelBase, IPriceListViewModel, IDisposable
    {
        private readonly IAppNavigationService _navigationService;
        private readonly ISettingsReader _settingsReader;
        private readonly IPlatformInfo _platformInfo;
        private readonly IContainer _container;
        private readonly CatalogueJavaScriptProxy _javaScriptProxy = new();
        private readonly CompositeDisposable _subscriptions = new();

        private string _title;
        private UrlHybridWebViewSource _urlSource;
        private bool _isActivating;
        private bool _isWebViewFatalError;
        private bool _isWebViewLoading;

        public PriceListViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _navigationService = container.Resolve<IAppNavigationService>();
            _settingsReader = container.Resolve<ISettingsReader>();
            _platformInfo = container.Resolve<IPlatformInfo>();

            GoBackCommand = new DelegateCommand(GoBack);
            JavaScriptMessageReceivedCommand = new DelegateCommand<string>(JavaScriptMessageReceived);
            WebNavigatedCommand = new DelegateCommand<string>(WebNavigated);
            WebNavigatingCommand = new DelegateCommand<string>(_ => IsWebViewFatalError = false);
            RefreshCommand = new DelegateCommand(Load);

            EventsHub.EventsStream<StoreEvents.TransactionProcessing>()
                .Subscribe(e => IsActivating = e.InProgress)
                .DisposeWith(_subscriptions);
            // InProgress is computed from both flags.
            Observable.Merge(this.ObserveForChange(vm => vm.IsActivating), this.ObserveForChange(vm => vm.IsWebViewLoading))
                .Subscribe(_ => RaisePropertyChanged(nameof(InProgress)))
                .DisposeWith(_subscriptions);
        }

        public ICommand GoBackCommand { get; }

        public ICommand JavaScriptMessageReceivedCommand { get; }

        public ICommand WebNavigatedCommand { get; }

        public ICommand WebNavigatingCommand { get; }

        public ICommand RefreshCommand { get; }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public UrlHybridWebViewSource UrlSource
        {
            get => _urlSource;
            private set => SetProperty(ref _urlSource, value);
        }

        public bool IsActivating
        {
            get => _isActivating;
            private set => SetProperty(ref _isActivating, value);
        }

        public bool InProgress => IsActivating || IsWebViewLoading;

        public bool IsWebViewFatalError
        {
            get => _isWebViewFatalError;
            set => SetProperty(ref _isWebViewFatalError, value);
        }

        public bool IsWebViewLoading
        {
            get => _isWebViewLoading;
            set => SetProperty(ref _isWebViewLoading, value);
        }

        public ICatalogueJavaScriptProxy JavaScriptProxy => _javaScriptProxy;

        private string CatalogueAddress => _settingsReader.GetSettings((Mobile.Db.Settings.Models.IAppConfig config) => config.BaseAddress);

        private string BaseUrl => $"https://{CatalogueAddress}";

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            EventsHub.Publish(UiEvents.StatusBarStyleRequested.AppThemeConsistentStatusBar());
            Load();
        }

        /// <summary>
        /// The sign-in page with the account's data, redirecting to the price list.
        /// </summary>
        private void Load() =>
            UrlSource = CataloguePostDataProvider.CreateSignInSource(_settingsReader, BaseUrl, CataloguePostDataProvider.RedirectToPriceListKey);

        /// <summary>
        /// The proxy goes only into the catalogue's own pages (the query is left out of the check).
        /// </summary>
        private void WebNavigated(string url)
        {
            if (!IsWebViewFatalError && url != null && url.WithoutQueryString().Contains(CatalogueAddress))
            {
                _javaScriptProxy.InjectAppProxy(BaseUrl);
            }
        }

        private void JavaScriptMessageReceived(string message) =>
            CatalogueJavaScriptMessage.Receive(this, message, javaScriptMessage =>
            {
                switch (javaScriptMessage.Type)
                {
                    case "APPPROXY:PROXY_UPDATED_HEADER":
                        Title = javaScriptMessage.Data.Title;
                        return true;
                    case "APPPROXY:OPEN_PAYMENT_PATH":
                        OpenPaymentPath(javaScriptMessage.Data);
                        return true;
                    case "APPPROXY:APP_PROXY_REGISTERED":
                        this.LogDebug($"{nameof(JavaScriptMessageReceived)} {javaScriptMessage.Type}");
                        return true;
                    default:
                        return false;
                }
            });

        private void OpenPaymentPath(IOpenPaymentPathData data)
        {
            if (_platformInfo.IsGooglePlayDistribution)
            {
                _container.Resolve<IStoreNavigationService>().TryOpenStoreView(Constants.Views.PriceListView);
                return;
            }

            var url = data.Url.StartsWith("/") ? BaseUrl + data.Url : data.Url;
            _navigationService.NavigateTo(Constants.Views.BrowserViewBottom, new NavigationParameters
            {
                { BrowserActionViewModel.BrowserActionNav, BrowserAction.ViewExternalUrl },
                { BrowserActionViewModel.UrlNav, url.WithAppendedAppMode() },
                { BrowserActionViewModel.TitleNav, data.Title }
            }).Subscribe();
        }

        private void GoBack()
        {
            EventsHub.Publish(UiEvents.StatusBarStyleRequested.AlwaysDarkStatusBar());
            UrlSource = UrlHybridWebViewSource.AboutBlank;
            _navigationService.GoBack().Subscribe();
        }

        public void Dispose() => _subscriptions.Clear();
    }
}
