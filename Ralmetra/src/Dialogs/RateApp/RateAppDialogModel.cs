using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs.RateApp;

/// <summary>
/// The rate-app dialog's choices: rate the app, send feedback or cancel.
/// </summary>
public class RateAppDialogModel : SingleResultDialogModel<RateAppResult>, IRateAppDialogModel
{
    public RateAppDialogModel()
    {
        RateAppRequestCommand = ResultCommand(RateAppResult.Rate);
        SendFeedbackRequestCommand = ResultCommand(RateAppResult.SendFeedback);
        CancelCommand = ResultCommand(RateAppResult.Cancel);
    }

    public ICommand RateAppRequestCommand { get; }

    public ICommand SendFeedbackRequestCommand { get; }

    public ICommand CancelCommand { get; }
}
