using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs.ReportError;

/// <summary>
/// The report-error dialog's choices: send a message, send a report or cancel.
/// </summary>
public class ReportErrorDialogModel : SingleResultDialogModel<ReportErrorResult>, IReportErrorDialogModel
{
    public ReportErrorDialogModel()
    {
        SendMessageCommand = ResultCommand(ReportErrorResult.SendMessage);
        SendReportCommand = ResultCommand(ReportErrorResult.SendReport);
        CancelCommand = ResultCommand(ReportErrorResult.Cancel);
    }

    public ICommand SendMessageCommand { get; }

    public ICommand SendReportCommand { get; }

    public ICommand CancelCommand { get; }
}
