using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.SignIn;

/// <summary>
/// The login form's layout (LoginView has no XAML): login and password entries with their errors
/// under them, the sign-in button, and the links to password help, registration and the operators.
/// Bound to an ILoginViewModel.
/// </summary>
public partial class LoginView
{
    private CustomScrollView CustomScrollView;
    private Grid LoginFormGrid;
    private Entry LoginEntry;
    private Entry PasswordEntry;

    private void InitializeComponent()
    {
        LoginEntry = new Entry { Placeholder = StringResources.Login, Keyboard = Keyboard.Email };
        LoginEntry.SetBinding(Entry.TextProperty, nameof(ILoginViewModel.Login));
        LoginEntry.Effects.Add(new AutofillEffect { Type = AutofillContentType.Username });

        PasswordEntry = new Entry { Placeholder = StringResources.PasswordHint, IsPassword = true };
        PasswordEntry.SetBinding(Entry.TextProperty, nameof(ILoginViewModel.Password));
        PasswordEntry.Effects.Add(new AutofillEffect { Type = AutofillContentType.Password });

        var signInButton = new Button { Text = StringResources.Login };
        signInButton.SetBinding(Button.CommandProperty, nameof(ILoginViewModel.SignInCommand));

        var forgotPasswordButton = new Button { Text = StringResources.ForgotYourPassword };
        forgotPasswordButton.SetBinding(Button.CommandProperty, nameof(ILoginViewModel.ForgotPasswordCommand));

        var signUpButton = new Button { Text = StringResources.CreateAccount };
        signUpButton.SetBinding(Button.CommandProperty, nameof(ILoginViewModel.NavigateToSignUpViewCommand));

        var operatorChooseButton = new Button { Text = StringResources.ChooseOperator };
        operatorChooseButton.SetBinding(Button.CommandProperty, nameof(ILoginViewModel.OperatorChooseCommand));

        var inProgress = new ActivityIndicator();
        inProgress.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ILoginViewModel.InProgress));

        var signInOptions = new VerticalStackLayout { Spacing = 8 };
        BindableLayout.SetItemTemplate(signInOptions, CreateSignInOptionTemplate());
        signInOptions.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ILoginViewModel.SignInOptions));
        signInOptions.SetBinding(IsVisibleProperty, nameof(ILoginViewModel.CanShowExternalLogin));

        LoginFormGrid = new Grid { Padding = new Thickness(20), RowSpacing = 8 };
        var rows = new View[]
        {
            LoginEntry,
            ErrorLabel(nameof(ILoginViewModel.LoginErrorText), nameof(ILoginViewModel.HasLoginError)),
            PasswordEntry,
            ErrorLabel(nameof(ILoginViewModel.PasswordErrorText), nameof(ILoginViewModel.HasPasswordError)),
            signInButton,
            inProgress,
            forgotPasswordButton,
            signUpButton,
            operatorChooseButton,
            signInOptions
        };
        for (var row = 0; row < rows.Length; row++)
        {
            LoginFormGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            LoginFormGrid.Add(rows[row], 0, row);
        }

        CustomScrollView = new CustomScrollView { Content = LoginFormGrid };
        Content = CustomScrollView;
    }

    /// <summary>
    /// A form field's error text, shown while the view model reports the error.
    /// </summary>
    internal static Label ErrorLabel(string textPath, string visiblePath)
    {
        var label = new Label { TextColor = Colors.Red };
        label.SetBinding(Label.TextProperty, textPath);
        label.SetBinding(IsVisibleProperty, visiblePath);
        return label;
    }
}
