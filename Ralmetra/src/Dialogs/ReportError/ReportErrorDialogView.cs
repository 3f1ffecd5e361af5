using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.I18n;
using Ralmetra.Mobile.Localization;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.Dialogs.ReportError;

/// <summary>
/// The report-error dialog (no XAML): its question and the send-message, send-report and cancel
/// buttons, bound to the dialog's model. Back cancels.
/// </summary>
public class ReportErrorDialogView : RalmetraPopupPage
{
    public ReportErrorDialogView(ReportErrorDialogViewModel viewModel)
    {
        BindingContext = viewModel;
        CloseWhenBackgroundIsClicked = false;

        var actions = new DialogActionStack { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.End, Spacing = 8 };
        actions.Children.Add(Action(StringResources.ContactSupportAction, nameof(IReportErrorDialogModel.SendMessageCommand)));
        actions.Children.Add(Action(LocalizedTextExtension.Get("SendReport"), nameof(IReportErrorDialogModel.SendReportCommand)));
        actions.Children.Add(Action(StringResources.Cancel, nameof(IReportErrorDialogModel.CancelCommand)));

        Content = new DialogFrame
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(24),
                Spacing = 12,
                Children = { new Label { Text = StringResources.SendReportToRalmetraTeamQuestion, FontSize = 16 }, actions }
            }
        };
    }

    private ReportErrorDialogViewModel ViewModel => (ReportErrorDialogViewModel)BindingContext;

    protected override bool OnBackButtonPressed()
    {
        ViewModel.Model.CancelCommand.Execute(null);
        return true;
    }

    private static DialogButton Action(string text, string command)
    {
        var action = new DialogButton { Text = text };
        action.SetBinding(Button.CommandProperty, $"{nameof(ReportErrorDialogViewModel.Model)}.{command}");
        return action;
    }
}
