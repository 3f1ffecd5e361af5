using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls.Effects;

namespace Ralmetra.Dialogs.Password;

/// <summary>
/// The password dialog (no XAML): header, description, the password entry with its error, the
/// forgot-password link and the left and right action buttons, all bound to the dialog's model.
/// Back does the left action.
/// </summary>
public class PasswordActionDialogView : RalmetraPopupPage
{
    public PasswordActionDialogView(PasswordActionDialogViewModel viewModel)
    {
        BindingContext = viewModel;
        CloseWhenBackgroundIsClicked = false;
        Automation.SetUiId(this, UiId.PasswordActionDialog);

        var header = new Label { FontSize = 20 };
        header.SetBinding(Label.TextProperty, "Model.HeaderText");

        var description = new Label { FontSize = 16 };
        description.SetBinding(Label.TextProperty, "Model.DescriptionText");

        var password = new Entry { IsPassword = true };
        password.SetBinding(Entry.TextProperty, "Model.Password");
        Automation.SetUiId(password, UiId.PasswordEntry);

        var error = new Label { FontSize = 12 };
        error.SetBinding(Label.TextProperty, "Model.PasswordError");
        error.SetBinding(IsVisibleProperty, "Model.HasPasswordError");

        var forgot = new Button { Text = Mobile.Localization.StringResources.ForgotYourPassword };
        forgot.SetBinding(Button.CommandProperty, "Model.ForgotPasswordCommand");
        Automation.SetUiId(forgot, UiId.ForgotPasswordButton);

        var left = new DialogButton();
        left.SetBinding(Button.TextProperty, "Model.LeftActionText");
        left.SetBinding(Button.CommandProperty, "Model.LeftActionCommand");
        Automation.SetUiId(left, UiId.NegativeButton);

        var right = new DialogButton();
        right.SetBinding(Button.TextProperty, "Model.RightActionText");
        right.SetBinding(Button.CommandProperty, "Model.RightActionCommand");
        Automation.SetUiId(right, UiId.PositiveButton);

        var actions = new DialogActionStack { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Spacing = 8 };
        actions.Children.Add(left);
        actions.Children.Add(right);

        Content = new DialogFrame
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(24),
                Spacing = 12,
                Children = { header, description, password, error, forgot, actions }
            }
        };
    }

    private PasswordActionDialogViewModel ViewModel => (PasswordActionDialogViewModel)BindingContext;

    protected override bool OnBackButtonPressed()
    {
        ViewModel.Model.LeftActionCommand.Execute(null);
        return true;
    }
}
