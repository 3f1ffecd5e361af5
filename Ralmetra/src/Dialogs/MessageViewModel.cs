namespace Ralmetra.Dialogs;

/// <summary>
/// The message dialog page's (DialogView) view model: title, message, buttons and result come
/// from the model given with the navigation.
/// </summary>
public class MessageViewModel : DialogViewModel<IMessageDialogModel>
{
}
