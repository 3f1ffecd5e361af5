/*
 * Backs an in-app web view whose page is chosen by a BrowserAction value. OnNavigatedTo stores the
 * action once, and BrowserActionSource turns it into a HybridWebViewSource; Refresh and
 * LoadTargetUrl rebuild that source, and app theme events re-run Refresh. After each page load,
 * WebNavigated injects a JavaScript proxy for Subscription pages and sends the current theme. JSON
 * messages from the page either end the injecting state or open another browser view or the
 * external browser. _canOpenBrowser blocks nested views until a BrowserClosed event arrives, and
 * CloseView publishes that event, clears state and subscriptions, then navigates back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using IConnectivity = Ralmetra.Mobile.Sync.IConnectivity;
using AppTheme = Ralmetra.Theme.AppTheme;
using Ralmetra.Extensions;
using Ralmetra.Exceptions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Ralmetra.Navigation;
using Ralmetra.Theme;
using Ralmetra.ViewModels;
using Newtonsoft.Json;
using Optional;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Navigation;
using BrowserClosed = Ralmetra.Events.UiEvents.BrowserClosed;
using StatusBarStyleRequested = Ralmetra.Events.UiEvents.StatusBarStyleRequested;
using static Ralmetra.Events.UiEvents.BrowserClosed;
using static Ralmetra.Events.UiEvents.StatusBarStyleRequested;

namespace Ralmetra.Browser
{
    public class BrowserActionViewModel : ViewModelBase, IBrowserActionViewModel
    {
        /// <summary>
        /// Navigation parameter keys; TitleNav and UseTransparentBackgroundNav are also passed to
        /// SetProperty as the property-changed names.
        /// </summary>
        public const string BrowserActionNav = "BrowserAction";
        public const string UseTransparentBackgroundNav = "UseTransparentBackground";
        public const string LoadTargetUrlNav = "LoadTargetUrl";
        public const string UrlNav = "Url";
        public const string TitleNav = "Title";
        public const string BrowserView = "BrowserView";

        private readonly IAppNavigationService _navigationService;
        private readonly ISettingsReader _settingsReader;
        private readonly IPlatformInfo _platformInfo;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Set by the LoadTargetUrl navigation parameter or by LoadTargetUrl itself. When no Url
        /// parameter is given, OnNavigatedTo loads the action's page only if this flag is true.
        /// </summary>
        private bool _shouldLoadTargetUrl;
        /// <summary>
        /// Set only for ChangeSubscription when a Url parameter is given, and read by
        /// BrowserActionSource to build the subscription redirect.
        /// </summary>
        private Option<string> _relativeUrl;
        private readonly CompositeDisposable _subscriptions = new();
        private readonly CatalogueJavaScriptProxy _javaScriptProxy = new();

        public BrowserActionViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _navigationService = container.Resolve<IAppNavigationService>();
            _settingsReader = container.Resolve<ISettingsReader>();
            _platformInfo = container.Resolve<IPlatformInfo>();
            _connectivity = container.Resolve<IConnectivity>();

            CloseViewCommand = new DelegateCommand(async () => { await CloseView(); });
            LoadTargetUrlCommand = new DelegateCommand(LoadTargetUrl);
            JavaScriptMessageReceivedCommand = new DelegateCommand<string?>(OnJavaScriptMessageReceived);
            RefreshCommand = new DelegateCommand(Refresh);
            NavigatedCommand = new DelegateCommand(WebNavigated);

            // Refresh runs before any action is stored, so when connected it sets Source to
            // about:blank and sets _shouldLoadTargetUrl to true. OnNavigatedTo then loads the
            // action's page unless a LoadTargetUrl parameter of false overrides the flag.
            InitSubscriptions();
            Refresh();
        }

        /// <summary>
        /// Stays None until OnNavigatedTo stores an action, and Clear resets it to None so the next
        /// navigation can set a new one.
        /// </summary>
        private Option<BrowserAction> _browserAction = Option.None<BrowserAction>();
        /// <summary>
        /// False while a nested browser view opened from this page is showing; HandleBrowserClosed
        /// sets it back.
        /// </summary>
        private bool _canOpenBrowser = true;

        public ICatalogueJavaScriptProxy JavaScriptProxy => _javaScriptProxy;
        public ICommand CloseViewCommand { get; }
        public ICommand LoadTargetUrlCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand NavigatedCommand { get; }
        public ICommand JavaScriptMessageReceivedCommand { get; }

        private string? _title;

        public string? Title
        {
            get => _title;
            set => SetProperty(ref _title, value, TitleNav);
        }

        private HybridWebViewSource? _source;

        public HybridWebViewSource? Source
        {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        private bool _useTransparentBackground;

        public bool UseTransparentBackground
        {
            get => _useTransparentBackground;
            private set => SetProperty(ref _useTransparentBackground, value, UseTransparentBackgroundNav);
        }

        private bool _isInjectingAppProxy;

        public bool IsInjectingAppProxy
        {
            get => _isInjectingAppProxy;
            private set => SetProperty(ref _isInjectingAppProxy, value);
        }

        private static void OpenExternalBrowser(string url)
        {
            // Relative or malformed URLs are silently dropped.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return;
            }

            IoCContainer.Instance.Resolve<IExternalBrowserService>().Open(uri);
        }

        private void InitSubscriptions()
        {
            // A theme change rebuilds the source, because the action URLs carry the current theme.
            EventsHub.EventsStream<Microsoft.Maui.ApplicationModel.AppTheme>()
                .ObserveOnUI()
                .Subscribe(_ => { Refresh(); })
                .DisposeWith(_subscriptions);

            EventsHub.EventsStream<BrowserClosed>()
                .ObserveOnUI()
                .Subscribe(_ => HandleBrowserClosed())
                .DisposeWith(_subscriptions);
        }

        protected virtual void HandleBrowserClosed()
        {
            _canOpenBrowser = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Parameters are read only while no action is stored, so navigating back to this page
            // keeps the first action and source.
            _browserAction.MatchNone(() =>
            {
                if (!parameters.TryGetValue(BrowserActionNav, out BrowserAction browserAction))
                {
                    throw new ArgumentException("missing navigation parameter BrowserAction ");
                }

                if (parameters.TryGetValue(LoadTargetUrlNav, out bool shouldLoadTargetUrl))
                {
                    _shouldLoadTargetUrl = shouldLoadTargetUrl;
                }

                if (parameters.TryGetValue(TitleNav, out string? title))
                {
                    Title = title;
                }

                if (parameters.TryGetValue(UseTransparentBackgroundNav, out bool useTransparentBackground))
                {
                    UseTransparentBackground = useTransparentBackground;
                }

                _browserAction = Option.Some(browserAction);

                if (parameters.TryGetValue(UrlNav, out string? url))
                {
                    // For ChangeSubscription, Url is a relative path. It must be stored in
                    // _relativeUrl first, because BrowserActionSource reads that field. Every
                    // other action loads Url as given.
                    if (browserAction == BrowserAction.ChangeSubscription)
                    {
                        _relativeUrl = Option.Some(url);
                        Source = BrowserActionSource(browserAction);
                    }
                    else
                    {
                        Source = url;
                    }
                }
                else if (_shouldLoadTargetUrl)
                {
                    Source = _browserAction.Map(BrowserActionSource).ValueOr(UrlHybridWebViewSource.AboutBlank);
                }

                // Published as, for example, "BrowserView_Subscription".
                AnalyticsEvents.ScreenShown.Publish($"{BrowserView}_{browserAction}");
            });
        }

        public void Clear()
        {
            Source = UrlHybridWebViewSource.AboutBlank;
            _browserAction = Option.None<BrowserAction>();
        }

        public void ClearSubscriptions()
        {
            _subscriptions.Clear();
        }

        private async Task CloseView()
        {
            // BrowserClosed lets the view that opened this one accept new open requests.
            // Subscription also restores the always-dark status bar, undoing the
            // AppThemeConsistentStatusBar style published when its source was built.
            _browserAction.MatchSome(action =>
            {
                BrowserClosed.Publish(action);
                if (action == BrowserAction.Subscription)
                {
                    EventsHub.Publish(AlwaysDarkStatusBar());
                }
            });
            Clear();
            // Disposing subscriptions before GoBack stops theme and BrowserClosed events from
            // reaching this instance after it closes.
            ClearSubscriptions();
            await _navigationService.GoBack(true);
        }

        protected void Refresh()
        {
            // When offline, the current page is kept instead of being replaced.
            if (!_connectivity.IsConnected)
            {
                return;
            }

            LoadTargetUrl();
            // Raised explicitly because SetProperty raises nothing when the rebuilt source equals
            // the current one, and the view must still reload.
            RaisePropertyChanged(nameof(Source));
        }

        private string BaseAddress()
        {
            return "https://" + _settingsReader.GetSettings(x => x.BaseAddress);
        }

        /// <summary>
        /// Only Subscription gets the app proxy; ChangeSubscription, which also loads a
        /// subscription page, does not.
        /// </summary>
        private bool ShouldInjectAppProxy()
        {
            return _browserAction.Map(a => a == BrowserAction.Subscription).ValueOr(false);
        }

        private void WebNavigated()
        {
            if (ShouldInjectAppProxy())
            {
                // Stays true until the page posts APPPROXY:APP_PROXY_REGISTERED, which
                // HandleAppProxyRegistered handles.
                IsInjectingAppProxy = true;
                _javaScriptProxy.InjectAppProxy(BaseAddress());
            }
            else
            {
                IsInjectingAppProxy = false;
            }

            TrySetTheme();
        }

        private void LoadTargetUrl()
        {
            _shouldLoadTargetUrl = true;
            Source = _browserAction.Map(BrowserActionSource).ValueOr(UrlHybridWebViewSource.AboutBlank);
        }

        /// <summary>
        /// Besides returning a source, some actions set Title or publish a status bar style, so
        /// every rebuild repeats those side effects. The template gets app mode and theme appended
        /// before formatting, so "{0}" becomes the configured host and "{1}" the page path.
        /// </summary>
        private HybridWebViewSource BrowserActionSource(BrowserAction browserAction)
        {
            var catalogueAddress = _settingsReader.GetSettings(appConfig => appConfig.BaseAddress);
            var webViewUrlTemplate = "https://{0}/{1}".WithAppendedAppMode().WithTheme();

            switch (browserAction)
            {
                case BrowserAction.ForgetPassword:
                    return string.Format(webViewUrlTemplate, catalogueAddress,
                        UniversalAddressType.ForgotPassword.ToUriPart());
                case BrowserAction.Regulations:
                    return string.Format(webViewUrlTemplate, catalogueAddress,
                        UniversalAddressType.Regulations.ToUriPart());
                case BrowserAction.PrivacyPolicy:
                    return string.Format(webViewUrlTemplate, catalogueAddress,
                        UniversalAddressType.Regulations.ToUriPart());
                case BrowserAction.Subscription:
                    Title = StringResources.SubscriptionMenu;
                    EventsHub.Publish(AppThemeConsistentStatusBar());
                    return CreateSubscriptionSource(catalogueAddress, UniversalAddressType.Catalogue.ToUriPart());
                case BrowserAction.SoftwareLicenses:
                    return _platformInfo.BundleAssetsUrlPrefix + "Licenses.html?isLight=" +
                           AppTheme.Current.IsLight;
                case BrowserAction.ViewExternalUrl:
                    // Returns the current source, so a Refresh keeps showing the URL that was
                    // passed in.
                    return Source;
                case BrowserAction.ChangeSubscription:
                    return _relativeUrl.Match(
                        relativeUrl => CreateSubscriptionSource(catalogueAddress, relativeUrl),
                        () => UrlHybridWebViewSource.AboutBlank);
                case BrowserAction.ConnectKindleInstructions:
                    EventsHub.Publish(AppThemeConsistentStatusBar());
                    return _settingsReader.GetSettings(appConfig => appConfig.Country).ToSupportOtgCableArticleAddress();
                case BrowserAction.SerialNumberKindleInstructions:
                    EventsHub.Publish(AppThemeConsistentStatusBar());
                    return _settingsReader.GetSettings(appConfig => appConfig.Country)
                        .ToSupportKindleSerialNumberArticleAddress();
                default:
                    // An action not listed here throws. Because OnNavigatedTo and Refresh call
                    // this method, the exception reaches those callers.
                    throw new ArgumentOutOfRangeException($"unknown action kind {browserAction}");
            }
        }

        private HybridWebViewSource CreateSubscriptionSource(string catalogueAddress, string subscriptionUriPart)
        {
            // Leading slashes are trimmed so "account" and "/account" both become "/account" in
            // the redirect.
            subscriptionUriPart = subscriptionUriPart.TrimStart('/');
            var isUserLoggedIn = _settingsReader.GetSettings(config => config.IsUserLoggedIn);
            if (!isUserLoggedIn)
            {
                // A logged-out user gets about:blank, not the login page.
                return UrlHybridWebViewSource.AboutBlank;
            }

            var postData = CataloguePostDataProvider.CreatePostData(_settingsReader);
            // When the post data carries ForceLogout and the handler agrees, the logout runs
            // before the page is built.
            if (postData.ContainsKey("ForceLogout") && AccountsMergedHandler.ShouldLogout)
            {
                AccountsMergedHandler.OnLogout();
            }

            // The redirect target, with its own app mode and catalogue parameters, is URL-encoded
            // so that its query string survives as a single redirect value. The outer login URL
            // then gets the same parameters appended.
            var redirect =
                WebUtility.UrlEncode(
                    $"/{subscriptionUriPart}".WithAppendedAppMode().WithAppendedCatalogueParams());
            var uri =
                $"https://{catalogueAddress}/{UniversalAddressType.LoginOrRedirect.ToUriPart()}?redirect={redirect}"
                    .WithAppendedAppMode().WithAppendedCatalogueParams();
            // The post data goes with the request to the login-or-redirect address.
            return new UrlHybridWebViewSource
            {
                Data = postData, Url = uri
            };
        }

        private void TrySetTheme()
        {
            var theme = _settingsReader.GetSettings(s => s.Theme);
            this.LogDebug($"{nameof(TrySetTheme)} {nameof(theme)}={theme}");
            CatalogueTheme catalogueTheme = theme.ToCatalogueTheme();
            // Called after every page navigation, so each newly loaded page receives the app's
            // theme setting.
            _javaScriptProxy.TrySendSetTheme(catalogueTheme);
        }

        private void OnJavaScriptMessageReceived(string? message)
        {
            try
            {
                this.LogDebug($"OnJavaScriptMessageReceived message={message}");
                // Null or malformed JSON throws here and is reported by the catch below, so a bad
                // message never escapes the command.
                var jsonMessage = JsonConvert.DeserializeObject<CatalogueJavaScriptMessage>(message!)!;
                this.LogDebug($"OnJavaScriptMessageReceived message .Type=" + jsonMessage.Type);
                switch (jsonMessage.Type)
                {
                    case "APPPROXY:APP_PROXY_REGISTERED":
                        HandleAppProxyRegistered();
                        break;
                    case "APPPROXY:OPEN_BROWSER":
                        HandleOpenBrowser(jsonMessage.Data!);
                        break;
                    default:
                        // Unknown message types are only reported; nothing else happens.
                        this.LogReport(new BrowserActionUnknownMessageException("Unsupported action type " + jsonMessage.Type),
                            message!);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.LogReport(new JavaScriptMessageReceivedException(ex.Message, ex), message!);
            }
        }

        private void HandleAppProxyRegistered()
        {
            IsInjectingAppProxy = false;
        }

        private void HandleOpenBrowser(IOpenBrowserData data)
        {
            // Requests are ignored while a nested view is open or when the URL is null or empty.
            if (!_canOpenBrowser || string.IsNullOrEmpty(data.Url))
            {
                return;
            }

            // External true opens the system browser; false or missing opens an in-app view.
            data.External.ToOption()
                .Filter(e => e)
                .Match(_ => { OpenExternalBrowser(data.Url); }, () => { OpenBrowserView(data.Url); });
        }

        private void OpenBrowserView(string url)
        {
            if (!_canOpenBrowser)
            {
                return;
            }

            // Cleared before navigating so repeated requests cannot stack views; the BrowserClosed
            // event published by the opened view resets it.
            _canOpenBrowser = false;
            // Only URLs on the catalogue host (query ignored) get app mode appended.
            if (url.WithoutQueryString().Contains(BaseAddress()))
            {
                url = url.WithAppendedAppMode();
            }

            _navigationService.NavigateTo("BrowserViewBottom", CreateBrowserViewNavigationParameters(url))
                .RunInUIObserveOnUI().Subscribe();
        }

        /// <summary>
        /// The opened view receives ViewExternalUrl, so it shows the URL as given, and its Refresh
        /// keeps that URL.
        /// </summary>
        protected virtual NavigationParameters CreateBrowserViewNavigationParameters(string url)
        {
            return new NavigationParameters
            {
                { BrowserActionNav, BrowserAction.ViewExternalUrl },
                { UrlNav, url }
            };
        }

        public void Dispose()
        {
            // Does the same as ClearSubscriptions.
            _subscriptions.Clear();
        }
    }
}
