/*
 * Rate-app dialog model yielding RateAppResult, with commands to rate, send feedback or cancel.
 */
using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs.RateApp;

public interface IRateAppDialogModel : IDialogModel<RateAppResult>
{
    ICommand RateAppRequestCommand { get; }
    ICommand SendFeedbackRequestCommand { get; }
    ICommand CancelCommand { get; }
}
