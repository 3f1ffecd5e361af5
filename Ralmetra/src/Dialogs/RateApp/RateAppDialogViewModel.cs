namespace Ralmetra.Dialogs.RateApp;

/// <summary>
/// The rate-app dialog page's view model: its model comes with the navigation.
/// </summary>
public class RateAppDialogViewModel : DialogViewModel<IRateAppDialogModel>
{
    protected override string ScreenName => Constants.Views.RateAppDialogView;
}
