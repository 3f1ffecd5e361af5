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
    private readonly SerialDisposable _subscription = new();

    public LoginView()
    {
        InitializeComponent();

        // Effects must be changed on the UI thread, so events are observed there before
        // reattaching.
        _subscription.Disposable = EventsHub.EventsStream<AppLoginEvents.AppLoginViewAppeared>()
            .ObserveOnUI()
            .Subscribe(_ => ReattachAutofillEffects());
    }

    private void ReattachAutofillEffects()
    {
        LoginEntry.Effects.FirstOrNone(e => e is AutofillEffect).MatchSome(effect =>
        {
            // Removing and re-adding the same effect makes MAUI detach it and attach it again,
            // which reruns its platform setup for autofill.
            LoginEntry.Effects.Remove(effect);
            LoginEntry.Effects.Add(effect);
        });
        PasswordEntry.Effects.FirstOrNone(e => e is AutofillEffect).MatchSome(effect =>
        {
            PasswordEntry.Effects.Remove(effect);
            PasswordEntry.Effects.Add(effect);
        });
    }

    public void Dispose()
    {
        CustomScrollView.TearDown();
        LoginFormGrid?.Behaviors.Clear();
        // Assigning a new value to the SerialDisposable disposes the current subscription, so no
        // further appear events reach this view.
        _subscription.Disposable = Disposable.Empty;
        LoginEntry.Effects.Clear();
        PasswordEntry.Effects.Clear();
    }
}
