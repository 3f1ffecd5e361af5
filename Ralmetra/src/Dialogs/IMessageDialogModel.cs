/*
 * Message dialog model producing a DialogResult stream. It carries title, message, button and
 * accessibility texts, an optional custom Content view, a DialogStyle, and positive, negative and
 * cancel commands. CanBeCancelled, an option text with a settable OptionResult and its command,
 * and a UiId automation id complete it.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs;

public interface IMessageDialogModel : IDialogModel<DialogResult>
{
    string Tag { get; }

    string PositiveText { get; }

    string NegativeText { get; }

    string Message { get; }

    string Title { get; }

    string AccessibilityDescription { get; }

    string PositiveTextDescription { get; }

    View Content { get; }

    bool CanBeCancelled { get; }

    ICommand PositiveCommand { get; }

    ICommand NegativeCommand { get; }
    ICommand CancelCommand { get; }

    DialogStyle Style { get; }

    UiId AutomationId { get; }
    string OptionText { get; }
    bool OptionResult { get; set; }
    ICommand OptionResultCommand { get; }
}
