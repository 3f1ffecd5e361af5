using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Browser;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.SignIn;

/// <summary>
/// The login form: it checks that both fields are filled, signs in through the user manager and
/// shows the outcome's error under the fields. The sign-in screen (AppLoginViewModel) leaves on
/// success.
/// </summary>
public class LoginViewModel : SignInFormViewModel, ILoginViewModel
{
    private readonly Subject<Unit> _navigateToSignUpRequests = new();
    private readonly Subject<BrowserAction> _browserActionRequests = new();

    private string _login;
    private string _loginErrorText;
    private string _password;
    private string _passwordErrorText;
    private bool _canSignInWithExternalAccount;

    public LoginViewModel(IContainer container) : base(container, userManager => userManager.LoginResultStream)
    {
        SignInOptions = new ObservableCollection<SignInOptionModel> { SignInOptionModel.Play, SignInOptionModel.TalvoZo };

        SignInCommand = new DelegateCommand(SignIn, () => !InProgress).ObservesProperty(() => InProgress);
        NavigateToSignUpViewCommand = new DelegateCommand(() => _navigateToSignUpRequests.OnNext(Unit.Default));
        OperatorChooseCommand = new DelegateCommand(AppLoginEvents.OperatorChooseRequested.Publish);
        ForgotPasswordCommand = new DelegateCommand(() => _browserActionRequests.OnNext(BrowserAction.ForgetPassword));
        SingInOptionSelectedCommand = new DelegateCommand<SignInOptionModel>(option => SignInWith(option.Option));
    }

    public string Login
    {
        get => _login;
        set => SetProperty(ref _login, value);
    }

    public bool HasLoginError => !string.IsNullOrEmpty(LoginErrorText);

    public string LoginErrorText
    {
        get => _loginErrorText;
        set
        {
            if (SetProperty(ref _loginErrorText, value))
            {
                RaisePropertyChanged(nameof(HasLoginError));
            }
        }
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public bool HasPasswordError => !string.IsNullOrEmpty(PasswordErrorText);

    public string PasswordErrorText
    {
        get => _passwordErrorText;
        set
        {
            if (SetProperty(ref _passwordErrorText, value))
            {
                RaisePropertyChanged(nameof(HasPasswordError));
            }
        }
    }

    public ObservableCollection<SignInOptionModel> SignInOptions { get; }

    public bool CanShowExternalLogin => _canSignInWithExternalAccount && SignInOptions.Count > 0;

    public ICommand NavigateToSignUpViewCommand { get; }

    public ICommand SignInCommand { get; }

    public ICommand OperatorChooseCommand { get; }

    public ICommand ForgotPasswordCommand { get; }

    public ICommand SingInOptionSelectedCommand { get; }

    public IObservable<Unit> NavigateToSignUpRequestStream => _navigateToSignUpRequests.AsObservable();

    public IObservable<BrowserAction> BrowserActionRequestStream => _browserActionRequests.AsObservable();

    public void SetCanSignInWithExternalAccount(bool state)
    {
        _canSignInWithExternalAccount = state;
        RaisePropertyChanged(nameof(CanShowExternalLogin));
    }

    /// <summary>
    /// Both fields must be filled; an empty one gets its warning and nothing is sent.
    /// </summary>
    private void SignIn()
    {
        LoginErrorText = string.IsNullOrWhiteSpace(Login) ? StringResources.LoginEmptyWarning : null;
        PasswordErrorText = string.IsNullOrEmpty(Password) ? StringResources.PasswordEmptyWarning : null;
        if (HasLoginError || HasPasswordError)
        {
            return;
        }

        UserManager.Login(Login.Trim(), Password, SignInData);
    }

    protected override void ShowError(string text) => PasswordErrorText = text;

    public override void Dispose()
    {
        base.Dispose();
        _navigateToSignUpRequests.OnCompleted();
        _browserActionRequests.OnCompleted();
    }
}
