using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Extensions;

public static class ViewExtensions
{
    /// <summary>
    /// Sets the padding from xamarin forms
    /// </summary>
    /// <param name="view">The view from android</param>
    /// <param name="thickness">Xamarin forms thickness element</param>
    public static void SetPadding(this View view, Xamarin.Forms.Thickness thickness)
    {
        // The values are cut to whole pixels with no dp conversion, so the thickness must already
        // be in pixels.
        view.SetPadding(
            (int) thickness.Left,
            (int) thickness.Top,
            (int) thickness.Right,
            (int) thickness.Bottom
        );
    }
    
    /// <summary>
    /// Sets the padding from xamarin forms
    /// </summary>
    /// <param name="view">The view from android</param>
    /// <param name="thickness">Xamarin forms thickness element</param>
    public static void SetPaddingDp(this View view, Xamarin.Forms.Thickness thickness)
    {
        // Unlike SetPadding, each side is treated as dp and turned into pixels with the view's own
        // context.
        view.SetPadding(
            view.Context.DpToPixels(thickness.Left),
            view.Context.DpToPixels(thickness.Top),
            view.Context.DpToPixels(thickness.Right),
            view.Context.DpToPixels(thickness.Bottom)
        );
    }

    /// <summary>
    /// Apply default bookshelf effect on the view
    /// </summary>
    /// <param name="view">The view to apply effect to</param>
    public static void TouchableEffect(this View view)
    {
        view.SetBackgroundResource(Resource.Drawable.item_effect);
    }
    
    public static void SetOnBoardingRect(
        this View view,
        bool isLightTheme
    )
    {
        if (view == null)
        {
            throw new ArgumentNullException(nameof(view));
        }
        
        // A view without onBoardingRectLayout is left unchanged and does not throw.
        view.FindViewById<FrameLayout>(Resource.Id.onBoardingRectLayout)
            .SomeNotNull()
            .MatchSome(layout =>
            {
                // The drawable is resolved against the current activity, so an activity must be in
                // the foreground when this runs.
                layout.Background = ContextCompat.GetDrawable(
                    Platform.CurrentActivity,
                    isLightTheme
                        ? Resource.Drawable.onBoardingWhiteBackground
                        : Resource.Drawable.onBoardingBlackBackground
                );
            });
    }

    public static void SetOnBoardingArrow(
        this View view,
        bool isLightTheme
    )
    {
        if (view == null)
        {
            throw new ArgumentNullException(nameof(view));
        }
        
        // A view without onBoardingImage is left unchanged; the light theme takes the light arrow.
        view.FindViewById<ImageView>(Resource.Id.onBoardingImage)
            .SomeNotNull()
            .MatchSome(image =>
            {
                image.SetImageResource(
                    isLightTheme
                        ? Resource.Drawable.onBoardingLightArrow
                        : Resource.Drawable.onBoardingDarkArrow
                );
            });
    }

    /// <summary>
    /// Closes the on-screen keyboard that the view's window holds, through the activity's input method service.
    /// </summary>
    public static void HideKeyboard(this View view, global::Android.App.Activity activity)
    {
        activity.GetSystemService(Context.InputMethodService)
            .SomeNotNull()
            .Map(manager => (global::Android.Views.InputMethods.InputMethodManager)manager)
            .MatchSome(manager => manager.HideSoftInputFromWindow(view.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None));
    }
}
