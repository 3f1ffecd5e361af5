/*
 * Outcomes of a password dialog: either of two buttons, a password reset, or cancel.
 */
namespace Ralmetra.Dialogs.Results
{
    public enum PasswordActionResult
    {
        LeftButtonAction,
        RightButtonAction,
        ResetPassword,
        Cancel
    }
}
