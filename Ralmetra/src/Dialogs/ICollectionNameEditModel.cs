/*
 * Collection name dialog yielding InputDialogResult: a settable name with error text and an error
 * flag, an IsValidating state, a placeholder, and cancel and validate commands.
 */
using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs;

public interface ICollectionNameEditModel : IDialogModel<Ralmetra.Mobile.Dialogs.InputDialogResult>
{
    ICommand CancelCommand { get; }
    ICommand ValidateInputCommand { get; }
    string CollectionNameErrorText { get; }
    bool HasCollectionNameError { get; }
    string CollectionName { get; set; }
    bool IsValidating { get; }
    string Placeholder { get; }
}
