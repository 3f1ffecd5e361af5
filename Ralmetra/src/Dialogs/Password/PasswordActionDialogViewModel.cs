namespace Ralmetra.Dialogs.Password;

/// <summary>
/// The password dialog page's view model: the prompt and its actions come from the model given
/// with the navigation.
/// </summary>
public class PasswordActionDialogViewModel : DialogViewModel<IPasswordActionDialogModel>
{
    protected override string ScreenName => Constants.Views.PasswordActionDialogView;
}
