using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.SignIn;

/// <summary>
/// The registration form of the sign-in screen: user name, e-mail and password with their errors,
/// the sign-up button and the regulations link. Bound to an IRegisterViewModel.
/// </summary>
public class RegisterView : ContentView, IDisposable
{
    public RegisterView()
    {
        var form = new Grid { Padding = new Thickness(20), RowSpacing = 8 };
        var rows = new View[]
        {
            BoundEntry(StringResources.UserNameHint, nameof(IRegisterViewModel.UserName), false),
            LoginView.ErrorLabel(nameof(IRegisterViewModel.UserNameErrorText), nameof(IRegisterViewModel.UserNameHasError)),
            BoundEntry(StringResources.Login, nameof(IRegisterViewModel.EmailAddress), false),
            LoginView.ErrorLabel(nameof(IRegisterViewModel.EmailErrorText), nameof(IRegisterViewModel.EmailHasError)),
            BoundEntry(StringResources.PasswordHint, nameof(IRegisterViewModel.Password), true),
            LoginView.ErrorLabel(nameof(IRegisterViewModel.PasswordErrorText), nameof(IRegisterViewModel.PasswordHasError)),
            CommandButton(StringResources.CreateAccount, nameof(IRegisterViewModel.SignUpCommand)),
            CommandButton(StringResources.Regulations, nameof(IRegisterViewModel.OpenRegulationsCommand))
        };
        for (var row = 0; row < rows.Length; row++)
        {
            form.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            form.Add(rows[row], 0, row);
        }

        Content = new CustomScrollView { Content = form };
    }

    public void Dispose() => this.TearDown();

    private static Entry BoundEntry(string placeholder, string path, bool isPassword)
    {
        var entry = new Entry { Placeholder = placeholder, IsPassword = isPassword };
        entry.SetBinding(Entry.TextProperty, path);
        return entry;
    }

    private static Button CommandButton(string text, string path)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, path);
        return button;
    }
}
