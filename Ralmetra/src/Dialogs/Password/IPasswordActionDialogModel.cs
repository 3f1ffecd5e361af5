/*
 * Password dialog model yielding PasswordActionResult: header and description texts, two labelled
 * actions each with its own command and in-progress flag, and a combined read-only
 * IsAnyActionInProgress. It also holds a settable password with error text and an error flag, and
 * a forgot-password command.
 */
using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs.Password;

public interface IPasswordActionDialogModel : IDialogModel<PasswordActionResult>
{
    string HeaderText { get; }
    string DescriptionText { get; }
    string LeftActionText { get; }
    string RightActionText { get; }
    string Password { get; set; }
    string PasswordError { get; }
    bool HasPasswordError { get; }
    bool IsLeftActionInProgress { get; }
    bool IsRightActionInProgress { get; }
    bool IsAnyActionInProgress { get; }
    ICommand LeftActionCommand { get; }
    ICommand RightActionCommand { get; }
    ICommand ForgotPasswordCommand { get; }
}
