using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.SignIn;

/// <summary>
/// The registration form: each field must be filled (its warning shows otherwise); the user manager
/// creates the account and signs in, and a failure shows under the password. The sign-in screen
/// (AppLoginViewModel) leaves on success.
/// </summary>
public class RegisterViewModel : ViewModelBase, IRegisterViewModel
{
    private readonly IUserManager _userManager;
    private readonly IAppNavigationService _navigationService;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Subject<BrowserAction> _browserActionRequests = new();

    private bool _inProgress;
    private string _userName;
    private string _userNameErrorText;
    private string _emailAddress;
    private string _emailErrorText;
    private string _password;
    private string _passwordErrorText;

    public RegisterViewModel(IContainer container)
    {
        if (container is null) throw new ArgumentNullException(nameof(container));

        _userManager = container.Resolve<IUserManager>();
        _navigationService = container.Resolve<IAppNavigationService>();

        SignInData = new SignInData(Constants.Views.AppLoginView);

        SignUpCommand = new DelegateCommand(SignUp, () => !InProgress).ObservesProperty(() => InProgress);
        SignUpWithFacebookCommand = new DelegateCommand(SignUpWithFacebook);
        OpenRegulationsCommand = new DelegateCommand(() => _browserActionRequests.OnNext(BrowserAction.Regulations));

        _userManager.OperationInProgress
            .ObserveOnUI()
            .Subscribe(inProgress => InProgress = inProgress)
            .DisposeWith(_subscriptions);
        _userManager.RegisterResultStream
            .ObserveOnUI()
            .Subscribe(result => result.MatchNone(error => PasswordErrorText = error.ToErrorText()))
            .DisposeWith(_subscriptions);
    }

    public bool InProgress
    {
        get => _inProgress;
        set => SetProperty(ref _inProgress, value);
    }

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    public string UserNameErrorText
    {
        get => _userNameErrorText;
        private set
        {
            if (SetProperty(ref _userNameErrorText, value))
            {
                RaisePropertyChanged(nameof(UserNameHasError));
            }
        }
    }

    public bool UserNameHasError => !string.IsNullOrEmpty(UserNameErrorText);

    public string EmailAddress
    {
        get => _emailAddress;
        set => SetProperty(ref _emailAddress, value);
    }

    public string EmailErrorText
    {
        get => _emailErrorText;
        private set
        {
            if (SetProperty(ref _emailErrorText, value))
            {
                RaisePropertyChanged(nameof(EmailHasError));
            }
        }
    }

    public bool EmailHasError => !string.IsNullOrEmpty(EmailErrorText);

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string PasswordErrorText
    {
        get => _passwordErrorText;
        private set
        {
            if (SetProperty(ref _passwordErrorText, value))
            {
                RaisePropertyChanged(nameof(PasswordHasError));
            }
        }
    }

    public bool PasswordHasError => !string.IsNullOrEmpty(PasswordErrorText);

    public ICommand SignUpCommand { get; }

    public ICommand SignUpWithFacebookCommand { get; }

    public ICommand OpenRegulationsCommand { get; }

    public IObservable<BrowserAction> BrowserActionRequestStream => _browserActionRequests.AsObservable();

    public SignInData SignInData { get; set; }

    public void OnAppear()
    {
    }

    public void OnDisappear()
    {
    }

    private void SignUp()
    {
        UserNameErrorText = string.IsNullOrWhiteSpace(UserName) ? StringResources.LoginEmptyWarning : null;
        EmailErrorText = string.IsNullOrWhiteSpace(EmailAddress) ? StringResources.EmailEmptyWarning : null;
        PasswordErrorText = string.IsNullOrEmpty(Password) ? StringResources.PasswordEmptyWarning : null;
        if (UserNameHasError || EmailHasError || PasswordHasError)
        {
            return;
        }

        _userManager.SignUp(new RegistrationData(UserName.Trim(), Password, EmailAddress.Trim(), false), SignInData);
    }

    /// <summary>
    /// Provider accounts are made on the operator login page, which reads the provider from
    /// "SignInOption".
    /// </summary>
    private void SignUpWithFacebook()
    {
        var parameters = new NavigationParameters { { Constants.NavigationParams.SignInOption, SignInOption.Facebook } };
        _navigationService.NavigateTo(Constants.Views.OperatorLoginView, parameters)
            .RunInUIObserveOnUI()
            .Subscribe();
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
        _browserActionRequests.OnCompleted();
    }
}
