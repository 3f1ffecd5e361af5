namespace Ralmetra.Dialogs.ReportError;

/// <summary>
/// The report-error dialog page's view model: its model comes with the navigation.
/// </summary>
public class ReportErrorDialogViewModel : DialogViewModel<IReportErrorDialogModel>
{
    protected override string ScreenName => Constants.Views.ReportErrorDialogView;
}
