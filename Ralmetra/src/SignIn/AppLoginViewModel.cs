using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.SignIn;

/// <summary>
/// The sign-in screen: it pages between the login form (0), the registration form (1) and the
/// operator choice (2), opens the browser pages the forms ask for, and leaves for the main screen
/// (or the target the sign-in names) once a sign-in or registration succeeds.
/// </summary>
public class AppLoginViewModel : ViewModelBase, IAppLoginViewModel
{
    private const string TargetScreen = "TargetScreen";
    private const int OperatorChooseIndex = 2;

    private readonly IAppNavigationService _navigationService;
    private readonly IUserManager _userManager;
    private readonly SerialDisposable _subscriptions = new();
    private readonly SerialDisposable _results = new();

    private int _currentIndex;
    private bool _canNavigate = true;
    private bool _isLoaded;
    private bool _hasNavigatedFromSignIn;

    public AppLoginViewModel(IContainer container)
    {
        if (container is null) throw new ArgumentNullException(nameof(container));

        _navigationService = container.Resolve<IAppNavigationService>();
        _userManager = container.Resolve<IUserManager>();
        LoginViewModel = container.Resolve<ILoginViewModel>();
        RegisterViewModel = container.Resolve<IRegisterViewModel>();
        OperatorChooseViewModel = container.Resolve<IOperatorChooseViewModel>();

        GoBackCommand = new DelegateCommand(GoBack);
    }

    public ICommand GoBackCommand { get; }

    public bool IsLoginActive => CurrentIndex == (int)AppLoginScreen.Login;

    public int CurrentIndex
    {
        get => _currentIndex;
        private set
        {
            if (SetProperty(ref _currentIndex, value))
            {
                RaisePropertyChanged(nameof(IsLoginActive));
            }
        }
    }

    public bool CanNavigate
    {
        get => _canNavigate;
        private set => SetProperty(ref _canNavigate, value);
    }

    public ILoginViewModel LoginViewModel { get; }

    public IRegisterViewModel RegisterViewModel { get; }

    public IOperatorChooseViewModel OperatorChooseViewModel { get; }

    public bool IsLoaded
    {
        get => _isLoaded;
        private set => SetProperty(ref _isLoaded, value);
    }

    public bool HasNavigatedFromSignIn
    {
        get => _hasNavigatedFromSignIn;
        private set => SetProperty(ref _hasNavigatedFromSignIn, value);
    }

    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);
        ShowTargetScreen(parameters);

        // Kept while a page opened from here covers this one: the operator's sign-in ends on its page.
        _results.Disposable = _userManager.LoginResultStream
            .Merge(_userManager.RegisterResultStream)
            .ObserveOnUI()
            .Subscribe(OnSignInResult);
    }

    /// <summary>
    /// Also reached when a screen opened from here goes back naming the form to show (the operator
    /// login page does).
    /// </summary>
    public override void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);
        ShowTargetScreen(parameters);

        _subscriptions.Disposable = new CompositeDisposable(
            EventsHub.EventsStream<AppLoginEvents.OperatorChooseRequested>()
                .ObserveOnUI()
                .Subscribe(_ => CurrentIndex = OperatorChooseIndex),
            LoginViewModel.NavigateToSignUpRequestStream
                .ObserveOnUI()
                .Subscribe(_ => CurrentIndex = (int)AppLoginScreen.Registration),
            LoginViewModel.BrowserActionRequestStream
                .Merge(RegisterViewModel.BrowserActionRequestStream)
                .ObserveOnUI()
                .Subscribe(OpenBrowser),
            _userManager.OperationInProgress
                .ObserveOnUI()
                .Subscribe(inProgress => CanNavigate = !inProgress));

        IsLoaded = true;
        AppLoginEvents.AppLoginViewAppeared.Publish();
    }

    public override void OnNavigatedFrom(INavigationParameters parameters)
    {
        _subscriptions.Disposable = Disposable.Empty;
        base.OnNavigatedFrom(parameters);
    }

    /// <summary>
    /// Leaving sign-in ends the forms' streams.
    /// </summary>
    public override void Destroy()
    {
        _subscriptions.Dispose();
        _results.Dispose();
        LoginViewModel.Dispose();
        RegisterViewModel.Dispose();
        base.Destroy();
    }

    private void ShowTargetScreen(INavigationParameters parameters)
    {
        if (parameters != null && parameters.TryGetValue(TargetScreen, out AppLoginScreen screen))
        {
            CurrentIndex = (int)screen;
        }
    }

    /// <summary>
    /// The forms show their own errors; a success leaves sign-in for good.
    /// </summary>
    private void OnSignInResult(Option<SignInData, SingInError> result)
    {
        result.MatchSome(signInData =>
        {
            HasNavigatedFromSignIn = true;
            AppLoginEvents.AppLoginSuccessful.Publish();
            _navigationService.ResetNavigationStack(signInData.TargetView.ValueOr(Constants.Views.MainView))
                .Subscribe();
        });
    }

    private void OpenBrowser(BrowserAction action)
    {
        var parameters = new NavigationParameters { { "BrowserAction", action } };
        _navigationService.NavigateTo(Constants.Views.BrowserViewBottom, parameters).Subscribe();
    }

    /// <summary>
    /// From another form back to the login form; from the login form out of sign-in.
    /// </summary>
    private void GoBack()
    {
        if (!IsLoginActive)
        {
            CurrentIndex = (int)AppLoginScreen.Login;
            return;
        }

        _navigationService.GoBack().Subscribe();
    }
}
