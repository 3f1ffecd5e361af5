/*
 * Android implementation of the shared dialog service, kept as one lazily created instance that
 * holds the application context. A snackbar is shown on the current activity's content view and
 * styled for the light or dark theme. It can carry an optional Revert action and an optional
 * dismiss callback. The shown snackbar is remembered so that showing another one, or calling
 * DismissSnackBar, dismisses it first. Toasts use only the application context and need no
 * activity.
 */
using System;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using Google.Android.Material.Snackbar;
using Ralmetra.Constants;
using Ralmetra.Mobile.Localization;
using Optional;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Application = Android.App.Application;
using ToastLength = Android.Widget.ToastLength;
using Toast = Android.Widget.Toast;
using Platform = Xamarin.Essentials.Platform;

namespace Ralmetra.Droid.Dialogs;

public class DroidDialogService : Ralmetra.Dialogs.DialogService
{
    public static DroidDialogService Instance => LazyInstance.Value;

    private static readonly Lazy<DroidDialogService> LazyInstance =
        new Lazy<DroidDialogService>(() => new DroidDialogService());
    
    private readonly global::Android.Content.Context _context;

    private DroidDialogService()
    {
        _context = Application.Context;
    }
    
    private const float SnackbarElevation = 6f;

    private Option<Snackbar> _snackBar = Option.None<Snackbar>();
    
    protected override void ShowSnackBar(
        string message,
        Option<Action> onCancel,
        Option<Action> onDismiss
    )
    {
        // Only one snackbar is kept at a time, so the previous one is dismissed before the new one
        // replaces the field.
        DismissSnackBar();

        var activity = Platform.CurrentActivity;
        var contentView = activity.FindViewById(global::Android.Resource.Id.Content);

        var snackBar = Snackbar.Make(contentView, message, Snackbar.LengthLong);
        
        snackBar.View.Background =
            ContextCompat.GetDrawable(_context, Theme.AppTheme.Current.IsLight
                ? Resource.Drawable.snackbar_background
                : Resource.Drawable.snackbar_background_dark);
        
        ViewCompat.SetElevation(snackBar.View, SnackbarElevation);

        var textView = snackBar.View.FindViewById<global::Android.Widget.TextView>(Resource.Id.snackbar_text);
        textView.SetTextColor(Theme.AppTheme.Current.PrimaryLabelTextColor.ToAndroid());

        onCancel.MatchSome(cancelAction =>
        {
            snackBar.SetActionTextColor(Colors.RalmetraGreen.ToAndroid());
            snackBar.SetAction(
                StringResources.Revert,
                v =>
                {
                    cancelAction();
                }
            );
        });

        onDismiss.MatchSome(dismissAction =>
        {
            // The callback ignores the dismiss event code, so the action runs however the snackbar
            // goes away, including when a later ShowSnackBar replaces it.
            var snackbarCallback = new SnackbarCallback(dismissAction);
            snackBar.AddCallback(snackbarCallback);
        });

        _snackBar = snackBar.Some();

        snackBar.Show();
    }

    public override void DismissSnackBar()
    {
        _snackBar.MatchSome(snackBar =>
        {
            // The field is cleared before Dismiss, so a repeated call finds None and does nothing.
            _snackBar = Option.None<Snackbar>();
            snackBar.Dismiss();
        });
    }

    public override void ShowToast(string message)
    {
        var toast = Toast.MakeText(_context, message, ToastLength.Long);
        toast.Show();
    }
}
