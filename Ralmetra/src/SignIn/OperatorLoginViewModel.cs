/*
 * Runs a web-view screen where an operator signs in through a catalogue web page served from the
 * configured base address. On arrival the sign-in option picks the title and login URL, or closes
 * the screen. Each finished page load on the catalogue host gets the app proxy injected, and JSON
 * messages the page posts back are routed by type: token login, hand-off to the app's own login or
 * registration screens, or a sync. Login results arrive on the user manager's stream and either
 * close the screen or show a toast. Derived busy and refresh flags are re-announced by Rx
 * subscriptions kept in one disposable set, which Clear empties when the screen closes or is left.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralmetra.Catalogue;
using Ralmetra.Controls;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Events.SignIn;
using static Ralmetra.Events.UiEvents;
using static Ralmetra.Constants.Views;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Newtonsoft.Json;
using Optional;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace Ralmetra.SignIn;

public class OperatorLoginViewModel : ApplicationLifecycleAwareViewModel, IOperatorLoginViewModel
{
    private readonly IDialogService _dialogService;
    private readonly IAppNavigationService _navigationService;
    private readonly ISettingsReader _settingsReader;
    private readonly Sync.ISyncHandler _syncHandler;
    private readonly IUserManager _userManager;

    /// <summary>
    /// Filled only by InitSubscriptions, which runs only from the constructor, so after Clear no
    /// login results or derived-property notices reach this instance.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];
    private readonly CatalogueJavaScriptProxy _javaScriptProxy = new();

    private readonly string _baseUrl;

    private SignInOption _signInOption;
    /// <summary>
    /// Cached from settings in HandleLoginResult and read by CanRefresh; because it is a plain
    /// field, its changes are announced by hand.
    /// </summary>
    private bool _isSignedInWithRalmetra;

    private string _title;
    private UrlHybridWebViewSource _urlSource;
    private bool _isActivating;
    private bool _isWebViewFatalError;
    private bool _isWebViewLoading;

    public OperatorLoginViewModel(IContainer container)
    {
        _dialogService = container.Resolve<IDialogService>();
        _navigationService = container.Resolve<IAppNavigationService>();
        _settingsReader = container.Resolve<ISettingsReader>();
        _syncHandler = container.Resolve<Sync.ISyncHandler>();
        _userManager = container.Resolve<IUserManager>();

        _baseUrl = _settingsReader.GetSettings<string>(x => x.BaseAddress);

        GoBackCommand = new DelegateCommand(async () => await GoBack());
        JavaScriptMessageReceivedCommand = new DelegateCommand<string>(JavaScriptMessageReceived);
        WebNavigatedCommand = new DelegateCommand<string>(WebNavigated);
        // Reloads the login URL for the current sign-in option; the command has no can-execute
        // check of its own, and CanRefresh is exposed separately for the view.
        RefreshCommand = new DelegateCommand(NavigateToLogin);

        InitSubscriptions();
    }

    public ICommand GoBackCommand { get; }

    public ICommand JavaScriptMessageReceivedCommand { get; }

    public ICommand WebNavigatedCommand { get; }

    public ICommand RefreshCommand { get; }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public UrlHybridWebViewSource UrlSource
    {
        get => _urlSource;
        set => SetProperty(ref _urlSource, value);
    }

    public bool IsActivating
    {
        get => _isActivating;
        private set => SetProperty(ref _isActivating, value);
    }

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

    /// <summary>
    /// With activating, loading and fatal error all false this is true; any one of them true makes
    /// it false.
    /// </summary>
    public bool IsLoadedWithoutFatalError => !InProgress && !IsWebViewFatalError;

    public bool InProgress => IsActivating || IsWebViewLoading;

    /// <summary>
    /// Offered only after a fatal web error, with nothing loading or activating, and when the
    /// settings read at the last login result did not report a sign-in.
    /// </summary>
    public bool CanRefresh => IsWebViewFatalError && !InProgress && !_isSignedInWithRalmetra;

    public ICatalogueJavaScriptProxy JavaScriptProxy => _javaScriptProxy;

    /// <summary>
    /// InProgress, CanRefresh and IsLoadedWithoutFatalError are computed, so SetProperty on their
    /// inputs never announces them; these chains do. The second chain observes InProgress itself,
    /// so a change to IsWebViewLoading flows through the first chain into all three notices.
    /// </summary>
    private void InitSubscriptions()
    {
        // Results are moved onto the UI thread before HandleLoginResult sets bindable properties
        // and may navigate.
        _userManager.LoginResultStream
            .ObserveOnUI()
            .Subscribe(async result => await HandleLoginResult(result))
            .DisposeWith(_subscriptions);

        Observable.Merge(
                this.ObserveForChange(vm => vm.IsActivating),
                this.ObserveForChange(vm => vm.IsWebViewLoading))
            .Subscribe(_ => RaisePropertyChanged(nameof(InProgress)))
            .DisposeWith(_subscriptions);

        Observable.Merge(
                this.ObserveForChange(vm => vm.InProgress),
                this.ObserveForChange(vm => vm.IsWebViewFatalError))
            .Subscribe(_ =>
            {
                RaisePropertyChanged(nameof(CanRefresh));
                RaisePropertyChanged(nameof(IsLoadedWithoutFatalError));
            })
            .DisposeWith(_subscriptions);
    }

    public override void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);

        // Any option other than TalvoZo or Play makes NavigateToLogin close the screen.
        _signInOption = parameters.GetValue<SignInOption>(nameof(SignInOption));

        // GoBack switches to an always-dark status bar when the screen is left.
        EventsHub.Publish(StatusBarStyleRequested.AppThemeConsistentStatusBar());

        AnalyticsEvents.ScreenShown.Publish(nameof(OperatorLoginView));

        NavigateToLogin();
    }

    private async Task GoBack()
    {
        EventsHub.Publish(StatusBarStyleRequested.AlwaysDarkStatusBar());

        var parameters = new NavigationParameters
        {
            { "SourceView", nameof(OperatorLoginView) }
        };

        // An activated app has signed in: the sign-in screen under this page leaves for the main
        // screen, so only popups are closed here. Otherwise it navigates back and passes SourceView.
        if (_settingsReader.GetSettings(x => x.IsActivated))
        {
            await _navigationService.PopAllPopups();
        }
        else
        {
            await _navigationService.GoBack(parameters);
        }

        // Runs after the navigation completes; OnNavigatedFrom also calls Clear, and clearing an
        // already empty set does nothing.
        Clear();

        OperatorLoginEvents.OperatorLoginClosed.Publish();
    }

    private void Clear()
    {
        _subscriptions.Clear();

        // Points the web view at a blank page so the catalogue page is dropped.
        UrlSource = UrlHybridWebViewSource.AboutBlank;
    }

    public override void OnNavigatedFrom(INavigationParameters parameters)
    {
        Clear();

        base.OnNavigatedFrom(parameters);
    }

    private string GetBaseUrl() => $"https://{_baseUrl}";

    private void JavaScriptMessageReceived(string message)
    {
        try
        {
            this.LogDebug("OnJavaScriptMessageReceived message received");
            // An unparsable message, or the JSON literal null (which gives a null object and then
            // a NullReferenceException on Type), ends in the catch below and is only logged.
            var javaScriptMessage = JsonConvert.DeserializeObject<CatalogueJavaScriptMessage>(message);

            this.LogDebug($"OnJavaScriptMessageReceived message .Type={javaScriptMessage.Type}");

            switch (javaScriptMessage.Type)
            {
                case "APPPROXY:GSM_SSO_LOGIN":
                    HandleGsmSsoLogin(javaScriptMessage.Data);
                    break;
                case "APPPROXY:PROXY_LOGIN_REQUEST":
                    HandleLoginRequest();
                    break;
                case "APPPROXY:PROXY_REGISTRATION_REQUEST":
                    HandleRegistrationRequest();
                    break;
                case "APPPROXY:UNLIMITED_SUBSCRIPTION_CHANGED":
                    HandleUnlimitedSubscriptionChanged();
                    break;
                // Recognised types that need no action here; they are logged so they are not
                // reported as unsupported.
                case "APPPROXY:APP_PROXY_REGISTERED":
                case "APPPROXY:PROXY_UPDATED_HEADER":
                    this.LogDebug($"OnJavaScriptMessageReceived ignored action: {javaScriptMessage.Type}");
                    break;
                default:
                    // Unknown types are reported with the raw message attached rather than
                    // silently dropped.
                    this.LogReport(new Exception("OnJavaScriptMessageReceived unsupported action type"), message);
                    break;
            }
        }
        catch (Exception exception)
        {
            this.LogDebug($"OnJavaScriptMessageReceived exception: {exception}");
        }
    }

    private void WebNavigated(string url)
    {
        // Writes the backing field, so no change notice is raised for UrlSource; the string
        // converts implicitly to the source type, as in NavigateToLogin.
        _urlSource = url;

        // After a fatal web error no proxy is injected, whatever page was reached.
        if (IsWebViewFatalError)
        {
            return;
        }

        // The host is parsed from the URL and compared whole, so a URL that only mentions the
        // catalogue host in its host name, path or query does not get the app proxy injected.
        if (Uri.TryCreate(url, UriKind.Absolute, out var pageUri)
            && Uri.TryCreate(GetBaseUrl(), UriKind.Absolute, out var baseUri)
            && string.Equals(pageUri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
        {
            JavaScriptProxy.InjectAppProxy(GetBaseUrl());
        }
    }

    private void HandleGsmSsoLogin(IGsmSsoLoginData data)
    {
        try
        {
            // Set before the login call; HandleLoginResult or the catch below resets it.
            IsActivating = true;

            var signInData = new SignInData(nameof(OperatorLoginView), true);

            // Matches enum member names case-sensitively; a numeric string also parses, even one
            // that matches no defined member.
            if (!Enum.TryParse(data.Domain, out Domain domain))
            {
                this.LogDebug("GsmSsoLogin cannot parse domain");

                _dialogService
                    .ShowMessage(MessageDialogModel.Error(
                        StringResources.LoginErrorTitle,
                        StringResources.OperatorLoginViewInvalidDomain,
                        StringResources.Ok))
                    .Subscribe(async _ => await GoBack());

                return;
            }

            // A null login becomes None. No result comes back from this call; on the normal path
            // HandleLoginResult is what clears IsActivating.
            _userManager.LoginWithToken(data.Token, domain, signInData, data.Login.SomeNotNull());
        }
        catch (Exception exception)
        {
            IsActivating = false;

            this.LogDebug($"{nameof(HandleGsmSsoLogin)} exception: {exception}");
        }
    }

    private void HandleLoginRequest()
    {
        // The handler is synchronous, so the navigation is queued onto the UI thread and not
        // awaited; unlike GoBack, it neither changes the status bar nor publishes
        // OperatorLoginClosed.
        ObservableFactory.CreateUnit(async () =>
            {
                var parameters = new NavigationParameters
                {
                    { "SourceView", "MainMenuView" },
                    { "TargetScreen", AppLoginScreen.Login }
                };

                await _navigationService.GoBack(parameters, false);

                Clear();
            })
            .RunInUIObserveOnUI()
            .Subscribe();
    }

    private void HandleRegistrationRequest()
    {
        // Same path as HandleLoginRequest, but asks for the registration screen.
        ObservableFactory.CreateUnit(async () =>
            {
                var parameters = new NavigationParameters
                {
                    { "SourceView", "MainMenuView" },
                    { "TargetScreen", AppLoginScreen.Registration }
                };

                await _navigationService.GoBack(parameters, false);

                Clear();
            })
            .RunInUIObserveOnUI()
            .Subscribe();
    }

    private void HandleUnlimitedSubscriptionChanged()
    {
        // While a token login is in flight the sync is skipped, and nothing here retries it
        // afterwards.
        if (IsActivating)
        {
            this.LogDebug($"{nameof(HandleUnlimitedSubscriptionChanged)} activating in progress, skipped");

            return;
        }

        _syncHandler.HandleSync();
    }

    private async Task HandleLoginResult(Option<SignInData, SingInError> result)
    {
        IsActivating = false;
        // This is a plain field with no change notification, so CanRefresh has to be raised by
        // hand below. The screen closes only when sign-in succeeded; otherwise it stays open and
        // tells why.
        _isSignedInWithRalmetra = _settingsReader.GetSettings(x => x.IsSignedInWithRalmetra);

        RaisePropertyChanged(nameof(CanRefresh));

        // A toast: a dialog, a popup page, would take this page's navigation (OnNavigatedFrom clears it).
        result.MatchNone(error => _dialogService.ShowToast(SignInFormViewModel.ErrorText(error)));

        // Closing uses the same GoBack as the back button, so the status bar, popups and
        // OperatorLoginClosed are handled the same way.
        if (_isSignedInWithRalmetra)
        {
            await GoBack();
        }
    }

    private void NavigateToLogin()
    {
        switch (_signInOption)
        {
            case SignInOption.TalvoZo:
                Title = StringResources.OperatorLoginViewTalvoZoTitle;

                UrlSource = $"{GetBaseUrl()}/talvozo/login/".WithAppendedAppMode();
                break;
            case SignInOption.Play:
                Title = StringResources.OperatorLoginViewPlayTitle;

                UrlSource = $"{GetBaseUrl()}/play/login/".WithAppendedAppMode();
                break;
            default:
                // Without a known option there is no page to load, so the screen closes through
                // GoBack on the UI thread, which also publishes OperatorLoginClosed.
                ObservableFactory.CreateUnit(async () => await GoBack()).RunInUIObserveOnUI().Subscribe();
                break;
        }
    }
}
