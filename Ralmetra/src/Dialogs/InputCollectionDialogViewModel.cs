namespace Ralmetra.Dialogs;

/// <summary>
/// The new-collection dialog page's view model: the name entry and its validation come from the
/// model given with the navigation.
/// </summary>
public class InputCollectionDialogViewModel : DialogViewModel<ICollectionNameEditModel>
{
    protected override string ScreenName => Constants.Views.InputCollectionDialogView;
}
