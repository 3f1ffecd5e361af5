/*
 * Exposes an optional ViewerMode for a dialog view model.
 */
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Dialogs;

public interface IDialogViewModel
{
    Option<ViewerMode> ViewerMode { get; }
}
