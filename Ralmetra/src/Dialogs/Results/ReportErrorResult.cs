/*
 * Outcomes of an error-report dialog: send a message, send a report, or cancel.
 */
namespace Ralmetra.Dialogs.Results
{
    public enum ReportErrorResult
    {
        SendMessage,
        SendReport,
        Cancel,
    }
}
