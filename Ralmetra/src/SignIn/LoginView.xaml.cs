/*
 * Each time a login-view-appeared event arrives, the view switches to the UI thread and removes
 * and re-adds the autofill effect on both entries. CanLoginAsync reports whether both the login
 * and password entries have text. A static template makes one button per sign-in option, and each
 * button's command comes from the enclosing LoginView's binding context. Dispose tears down the
 * scroll view, behaviors, subscription and effects.
 */
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.SignIn;
using Ralmetra.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Optional.Collections;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Ralmetra.SignIn;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginView : ContentView, IDisposable
{
    /// <summary>
    /// Holds the appeared-event subscription; Dispose sets it to Disposable.Empty, which disposes
    /// the earlier subscription.
    /// </summary>
    private readonly SerialDisposable _subscription = new();

    public LoginView()
    {
        InitializeComponent();

        _subscription.Disposable = EventsHub.EventsStream<AppLoginEvents.AppLoginViewAppeared>()
            .ObserveOnUI()
            .Subscribe(_ => ReattachAutofillEffects());
    }

    private void ReattachAutofillEffects()
    {
        // Removing and re-adding the first AutofillEffect detaches and reattaches it; an entry
        // without one is left unchanged.
        LoginEntry.Effects.FirstOrNone(e => e is AutofillEffect).MatchSome(effect =>
        {
            LoginEntry.Effects.Remove(effect);
            LoginEntry.Effects.Add(effect);
        });
        PasswordEntry.Effects.FirstOrNone(e => e is AutofillEffect).MatchSome(effect =>
        {
            PasswordEntry.Effects.Remove(effect);
            PasswordEntry.Effects.Add(effect);
        });
    }

    public async Task<bool> CanLoginAsync() {
        // Null and empty text both count as missing, but whitespace-only text passes.
        if (string.IsNullOrEmpty(LoginEntry.Text)) {
            return false;
        }
        if (string.IsNullOrEmpty(PasswordEntry.Text)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A button per external sign-in option (the view model's SignInOptions); tapping it runs the
    /// view model's SingInOptionSelectedCommand with its option.
    /// </summary>
    private static DataTemplate CreateSignInOptionTemplate() {
        return new DataTemplate(() => {
            var button = new Button();
            button.SetBinding(Button.TextProperty, nameof(SignInOptionModel.Option));
            button.SetBinding(Button.ImageSourceProperty, nameof(SignInOptionModel.Icon));
            button.SetBinding(VisualElement.BackgroundColorProperty, nameof(SignInOptionModel.BrandColor));
            // "." binds the parameter to the option model itself.
            button.SetBinding(Button.CommandParameterProperty, ".");
            // The button's own context is the option, so the relative binding climbs to the
            // nearest LoginView and reads the command from its BindingContext.
            button.SetBinding(Button.CommandProperty, new Binding($"{nameof(BindingContext)}.{nameof(ILoginViewModel.SingInOptionSelectedCommand)}",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(LoginView))));
            return button;
        });
    }

    public void Dispose()
    {
        CustomScrollView.TearDown();
        LoginFormGrid?.Behaviors.Clear();
        _subscription.Disposable = Disposable.Empty;
        LoginEntry.Effects.Clear();
        PasswordEntry.Effects.Clear();
    }
}
