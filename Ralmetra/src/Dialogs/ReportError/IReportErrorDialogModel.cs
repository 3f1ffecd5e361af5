using System.Windows.Input;
using Ralmetra.Dialogs.Results;

namespace Ralmetra.Dialogs.ReportError;

/// <summary>
/// Error report dialog model yielding ReportErrorResult, with send-message, send-report and cancel
/// commands.
/// </summary>
public interface IReportErrorDialogModel : IDialogModel<ReportErrorResult>
{
    ICommand SendMessageCommand { get; }
    ICommand SendReportCommand { get; }
    ICommand CancelCommand { get; }
}
