/*
 * Adapter that passes a snackbar's dismissal on to a .NET action; a null action is stored as None
 * and never runs.
 */
using System;
using Google.Android.Material.Snackbar;
using Java.Lang;
using Optional;

namespace Ralmetra.Droid.Dialogs;

internal class SnackbarCallback : BaseTransientBottomBar.BaseCallback
{
    private Option<Action> _onDismiss;

    public SnackbarCallback(Action onDismiss)
    {
        _onDismiss = onDismiss.SomeNotNull();
    }

    /// <summary>
    /// Runs for every dismissal event.
    /// </summary>
    public override void OnDismissed(Java.Lang.Object transientBottomBar, int @event)
    {
        _onDismiss.MatchSome(action =>
        {
            action();
        });
    }
}
