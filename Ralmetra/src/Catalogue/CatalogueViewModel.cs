using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Ralmetra.Store;
using Ralmetra.ViewModels;

namespace Ralmetra.Catalogue
{
    /// <summary>
    /// The catalogue tab: the store's web pages, first opened through the catalogue's sign-in with
    /// the account's data (redirecting to the catalogue), or at the page another screen asks for
    /// (CatalogueUrl, or a book by its remote ids). The pages the user went through are kept, so
    /// back returns over them before it leaves the tab. The app proxy goes into the catalogue's own
    /// pages; the page's script then names its header and search info, and asks for sign-in,
    /// registration or the price list.
    /// </summary>
    public class CatalogueViewModel : ViewModelBase, ICatalogueViewModel
    {
        private readonly IAppNavigationService _navigationService;
        private readonly ISettingsReader _settingsReader;
        private readonly IContainer _container;
        private readonly CatalogueJavaScriptProxy _javaScriptProxy = new();
        private readonly Stack<string> _visitedUrls = new();
        private readonly CompositeDisposable _subscriptions = new();

        private string _title;
        private UrlHybridWebViewSource _urlSource;
        private bool _isLoading;
        private bool _isFatalError;
        private bool _isInjectingAppProxy;
        private Option<string> _searchInfo = Option.None<string>();

        public CatalogueViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _navigationService = container.Resolve<IAppNavigationService>();
            _settingsReader = container.Resolve<ISettingsReader>();

            GoBackCommand = new DelegateCommand(() => OnBackButtonPressed());
            RefreshCommand = new DelegateCommand(() => UrlSource = _visitedUrls.Count > 0 ? CatalogueSource(_visitedUrls.Pop()) : SignInSource());
            JavaScriptMessageReceivedCommand = new DelegateCommand<string>(JavaScriptMessageReceived);
            WebNavigatedCommand = new DelegateCommand<string>(WebNavigated);
            WebNavigatingCommand = new DelegateCommand<string>(_ => IsFatalError = false);
            ShowInfoCommand = new DelegateCommand(ShowInfo);

            // ShowContent and ShowProgress follow both flags.
            Observable.Merge(this.ObserveForChange(vm => vm.IsLoading), this.ObserveForChange(vm => vm.IsFatalError))
                .Subscribe(_ =>
                {
                    RaisePropertyChanged(nameof(ShowContent));
                    RaisePropertyChanged(nameof(ShowProgress));
                })
                .DisposeWith(_subscriptions);

            UrlSource = SignInSource();
        }

        public bool CanGoBack => _visitedUrls.Count > 1;

        public ICommand GoBackCommand { get; }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public ICommand RefreshCommand { get; }

        public UrlHybridWebViewSource UrlSource
        {
            get => _urlSource;
            set => SetProperty(ref _urlSource, value);
        }

        public ICatalogueJavaScriptProxy JavaScriptProxy => _javaScriptProxy;

        public ICommand JavaScriptMessageReceivedCommand { get; }

        public ICommand WebNavigatedCommand { get; }

        public ICommand WebNavigatingCommand { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool ShowContent => !IsLoading && !IsFatalError;

        public bool ShowProgress => IsLoading && !IsFatalError;

        public bool IsInjectingAppProxy
        {
            get => _isInjectingAppProxy;
            set => SetProperty(ref _isInjectingAppProxy, value);
        }

        public bool IsFatalError
        {
            get => _isFatalError;
            set => SetProperty(ref _isFatalError, value);
        }

        public bool CanShowInfo => _searchInfo.HasValue;

        public ICommand ShowInfoCommand { get; }

        private string CatalogueAddress => _settingsReader.GetSettings((IAppConfig config) => config.BaseAddress);

        private string BaseUrl => $"https://{CatalogueAddress}";

        /// <summary>
        /// A page asked for by another screen: an address (relative to the catalogue, or whole) or
        /// a book by its remote ids.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.TryGetValue(Constants.NavigationParams.CatalogueUrl, out string url) && !string.IsNullOrEmpty(url))
            {
                UrlSource = CatalogueSource(url);
            }
            else if (parameters.ContainsKey(Constants.NavigationParams.RemoteEbookId) || parameters.ContainsKey(Constants.NavigationParams.RemoteAudiobookId))
            {
                var ids = new List<string>();
                if (parameters.TryGetValue(Constants.NavigationParams.RemoteEbookId, out long ebookId))
                {
                    ids.Add($"{CatalogueUrlParams.EbookId}={ebookId}");
                }

                if (parameters.TryGetValue(Constants.NavigationParams.RemoteAudiobookId, out long audiobookId))
                {
                    ids.Add($"{CatalogueUrlParams.AudiobookId}={audiobookId}");
                }

                UrlSource = CatalogueSource($"/{UniversalAddressType.Catalogue.ToUriPart()}?{string.Join("&", ids)}");
            }
        }

        /// <summary>
        /// Back returns to the page before the current one; false when there is none, so the app
        /// leaves the tab.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (!CanGoBack)
            {
                return false;
            }

            _visitedUrls.Pop();
            UrlSource = CatalogueSource(_visitedUrls.Pop());
            RaisePropertyChanged(nameof(CanGoBack));
            return true;
        }

        private UrlHybridWebViewSource SignInSource() =>
            CataloguePostDataProvider.CreateSignInSource(_settingsReader, BaseUrl, CataloguePostDataProvider.RedirectToCatalogueKey);

        private UrlHybridWebViewSource CatalogueSource(string url) =>
            (url.StartsWith("/") ? BaseUrl + url : url).WithAppendedAppMode().WithTheme();

        /// <summary>
        /// Each page reached is kept (a reload of the same page once); the proxy goes only into the
        /// catalogue's own pages (the query is left out of the check).
        /// </summary>
        private void WebNavigated(string url)
        {
            if (string.IsNullOrEmpty(url) || url == UrlHybridWebViewSource.AboutBlankUrl)
            {
                return;
            }

            if (_visitedUrls.Count == 0 || _visitedUrls.Peek() != url)
            {
                _visitedUrls.Push(url);
                RaisePropertyChanged(nameof(CanGoBack));
            }

            IsInjectingAppProxy = !IsFatalError && url.WithoutQueryString().Contains(CatalogueAddress);
            if (IsInjectingAppProxy)
            {
                _javaScriptProxy.InjectAppProxy(BaseUrl);
                _javaScriptProxy.TrySendSetTheme(_settingsReader.GetSettings((IAccountSettings s) => s.Theme).ToCatalogueTheme());
            }
        }

        private void JavaScriptMessageReceived(string message) =>
            CatalogueJavaScriptMessage.Receive(this, message, javaScriptMessage =>
            {
                switch (javaScriptMessage.Type)
                {
                    case "APPPROXY:APP_PROXY_REGISTERED":
                        IsInjectingAppProxy = false;
                        _searchInfo = javaScriptMessage.Data?.SearchInfo.SomeNotNull()
                            .Filter(info => info.Enabled == true && !string.IsNullOrEmpty(info.Text))
                            .Map(info => info.Text) ?? Option.None<string>();
                        RaisePropertyChanged(nameof(CanShowInfo));
                        return true;
                    case "APPPROXY:PROXY_UPDATED_HEADER":
                        Title = javaScriptMessage.Data.Title;
                        return true;
                    case "APPPROXY:PROXY_LOGIN_REQUEST":
                        OpenSignIn(AppLoginScreen.Login);
                        return true;
                    case "APPPROXY:PROXY_REGISTRATION_REQUEST":
                        OpenSignIn(AppLoginScreen.Registration);
                        return true;
                    case "APPPROXY:OPEN_PAYMENT_PATH":
                        _container.Resolve<IStoreNavigationService>().OpenPriceList(Constants.Views.CatalogueView);
                        return true;
                    default:
                        return false;
                }
            });

        private void OpenSignIn(AppLoginScreen screen) =>
            _navigationService.NavigateTo(Constants.Views.AppLoginView, new NavigationParameters
            {
                { "SourceView", Constants.Views.CatalogueView },
                { "TargetScreen", screen }
            }).Subscribe();

        private void ShowInfo() =>
            _searchInfo.MatchSome(text =>
                _container.Resolve<IDialogService>().ShowMessage(MessageDialogModel.Information(text, StringResources.Ok)).Subscribe());

        public void Dispose() => _subscriptions.Clear();
    }
}
