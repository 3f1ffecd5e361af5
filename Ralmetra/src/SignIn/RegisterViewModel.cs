using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Browser;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;

namespace Ralmetra.SignIn;

/// <summary>
/// The registration form: each field must be filled (its warning shows otherwise); the user manager
/// creates the account and signs in, and a failure shows under the password. The sign-in screen
/// (AppLoginViewModel) leaves on success.
/// </summary>
public class RegisterViewModel : SignInFormViewModel, IRegisterViewModel
{
    private readonly Subject<BrowserAction> _browserActionRequests = new();

    private string _userName;
    private string _userNameErrorText;
    private string _emailAddress;
    private string _emailErrorText;
    private string _password;
    private string _passwordErrorText;

    public RegisterViewModel(IContainer container) : base(container, userManager => userManager.RegisterResultStream)
    {
        SignUpCommand = new DelegateCommand(SignUp, () => !InProgress).ObservesProperty(() => InProgress);
        // Provider accounts are made on the provider's sign-in page.
        SignUpWithFacebookCommand = new DelegateCommand(() => SignInWith(SignInOption.Facebook));
        OpenRegulationsCommand = new DelegateCommand(() => _browserActionRequests.OnNext(BrowserAction.Regulations));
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

    private void SignUp()
    {
        UserNameErrorText = string.IsNullOrWhiteSpace(UserName) ? StringResources.LoginEmptyWarning : null;
        EmailErrorText = string.IsNullOrWhiteSpace(EmailAddress) ? StringResources.EmailEmptyWarning : null;
        PasswordErrorText = string.IsNullOrEmpty(Password) ? StringResources.PasswordEmptyWarning : null;
        if (UserNameHasError || EmailHasError || PasswordHasError)
        {
            return;
        }

        UserManager.SignUp(new RegistrationData(UserName.Trim(), Password, EmailAddress.Trim(), false), SignInData);
    }

    protected override void ShowError(string text) => PasswordErrorText = text;

    public override void Dispose()
    {
        base.Dispose();
        _browserActionRequests.OnCompleted();
    }
}
