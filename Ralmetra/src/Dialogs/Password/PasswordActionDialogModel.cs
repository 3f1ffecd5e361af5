using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Dialogs.Password;

/// <summary>
/// A password prompt with a left and a right action. The password is checked (at least six
/// characters) from its first change on, or when an action forces it; the actions themselves are
/// the subclass's.
/// </summary>
public abstract class PasswordActionDialogModel : BindableBase, IPasswordActionDialogModel
{
    public const int MinPasswordLength = 6;

    private readonly Subject<PasswordActionResult> _result = new();
    private string _password = string.Empty;
    private string _passwordError = string.Empty;
    private bool _isLeftActionInProgress;
    private bool _isRightActionInProgress;
    private bool _isValidationOn;

    protected PasswordActionDialogModel(string headerText, string descriptionText, string leftActionText, string rightActionText)
    {
        HeaderText = headerText;
        DescriptionText = descriptionText;
        LeftActionText = leftActionText;
        RightActionText = rightActionText;

        LeftActionCommand = new DelegateCommand(async () => await LeftAction());
        RightActionCommand = new DelegateCommand(async () => await RightAction());
        ForgotPasswordCommand = new DelegateCommand(() => PublishResult(PasswordActionResult.ResetPassword));
    }

    public IObservable<PasswordActionResult> ResultStream => _result.AsObservable();

    public string HeaderText { get; }

    public string DescriptionText { get; }

    public string LeftActionText { get; }

    public string RightActionText { get; }

    public string Password
    {
        get => _password;
        set
        {
            _isValidationOn = true;
            SetProperty(ref _password, value ?? string.Empty);
            ValidatePassword();
        }
    }

    public string PasswordError
    {
        get => _passwordError;
        protected set
        {
            if (SetProperty(ref _passwordError, value ?? string.Empty))
            {
                RaisePropertyChanged(nameof(HasPasswordError));
            }
        }
    }

    public bool HasPasswordError => !string.IsNullOrEmpty(PasswordError);

    public bool IsLeftActionInProgress
    {
        get => _isLeftActionInProgress;
        protected set
        {
            if (SetProperty(ref _isLeftActionInProgress, value))
            {
                RaisePropertyChanged(nameof(IsAnyActionInProgress));
            }
        }
    }

    public bool IsRightActionInProgress
    {
        get => _isRightActionInProgress;
        protected set
        {
            if (SetProperty(ref _isRightActionInProgress, value))
            {
                RaisePropertyChanged(nameof(IsAnyActionInProgress));
            }
        }
    }

    public bool IsAnyActionInProgress => IsLeftActionInProgress || IsRightActionInProgress;

    public ICommand LeftActionCommand { get; }

    public ICommand RightActionCommand { get; }

    public ICommand ForgotPasswordCommand { get; }

    protected abstract Task LeftAction();

    protected abstract Task RightAction();

    protected virtual bool CanValidatePassword() => _isValidationOn;

    /// <summary>
    /// Turns the check on and runs it: true when the password may be used.
    /// </summary>
    protected bool ForceValidatePassword()
    {
        _isValidationOn = true;
        return ValidatePassword();
    }

    protected void PublishResult(PasswordActionResult result) => _result.OnNext(result);

    private bool ValidatePassword()
    {
        if (!CanValidatePassword())
        {
            return true;
        }

        PasswordError = string.IsNullOrEmpty(Password)
            ? StringResources.PasswordEmptyWarning
            : Password.Length < MinPasswordLength ? StringResources.protocol_password_is_too_short : string.Empty;
        return !HasPasswordError;
    }
}
