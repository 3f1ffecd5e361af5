using System.Windows.Input;
using Prism.Commands;
using Ralmetra.Controls.Effects;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs;

/// <summary>
/// A message dialog: title, message and one or two buttons. The first button pressed (or a
/// cancel, where the dialog may be cancelled) gives the one result and completes the stream; with
/// the checkbox style the positive and negative results say whether the option was ticked.
/// </summary>
public class MessageDialogModel : SingleResultDialogModel<DialogResult>, IMessageDialogModel
{
    private bool _optionResult;

    public MessageDialogModel(string title, string message, string positiveText, string negativeText, bool canBeCancelled = true,
        UiId automationId = UiId.QuestionDialog, DialogStyle style = DialogStyle.Simple, string optionText = null, string tag = null)
    {
        Title = title;
        Message = message;
        PositiveText = positiveText;
        NegativeText = negativeText;
        CanBeCancelled = canBeCancelled;
        Style = style;
        OptionText = optionText;
        Tag = tag;
        AutomationId = style == DialogStyle.Checkbox ? UiId.DialogWithCheckbox : automationId;
        PositiveTextDescription = positiveText;
        AccessibilityDescription = string.IsNullOrEmpty(title) ? message : $"{title}. {message}";

        PositiveCommand = new DelegateCommand(() => Close(OptionResult ? DialogResult.PositiveChecked : DialogResult.Positive));
        NegativeCommand = new DelegateCommand(() => Close(OptionResult ? DialogResult.NegativeChecked : DialogResult.Negative));
        CancelCommand = new DelegateCommand(() =>
        {
            if (CanBeCancelled)
            {
                Close(DialogResult.Cancel);
            }
        });
        OptionResultCommand = new DelegateCommand(() => OptionResult = !OptionResult);
    }

    public static MessageDialogModel Error(string title, string message, string positiveText) =>
        new(title, message, positiveText, null, automationId: UiId.ErrorDialog);

    public static MessageDialogModel Information(string message, string positiveText) =>
        new(null, message, positiveText, null, automationId: UiId.InformationDialog);

    public static MessageDialogModel Question(string title, string message, string positiveText, string negativeText, bool canBeCancelled = true) =>
        new(title, message, positiveText, negativeText, canBeCancelled);

    public string Tag { get; }

    public string PositiveText { get; }

    public string NegativeText { get; }

    public string Message { get; }

    public string Title { get; }

    public string AccessibilityDescription { get; }

    public string PositiveTextDescription { get; }

    public View Content { get; init; }

    public bool CanBeCancelled { get; }

    public ICommand PositiveCommand { get; }

    public ICommand NegativeCommand { get; }

    public ICommand CancelCommand { get; }

    public DialogStyle Style { get; }

    public UiId AutomationId { get; }

    public string OptionText { get; }

    public bool OptionResult
    {
        get => _optionResult;
        set => SetProperty(ref _optionResult, value);
    }

    public ICommand OptionResultCommand { get; }
}
