using Android.Content;
using Xamarin.Forms;

namespace Ralmetra.Droid.Extensions;

/// <summary>
/// Converts Xamarin.Forms values given in dp into device pixels.
/// </summary>
public static class ThicknessExtensions
{
    /// <summary>
    /// Converts the thickness from xamarin forms into android thickness (dps to pixels)
    /// </summary>
    /// <param name="thickness">The thikness from xamarin forms</param>
    /// <param name="context">The android context to make conversion dp -> pixels</param>
    public static Thickness ToAndroid(
        this Thickness thickness,
        global::Android.Content.Context context
    )
    {
        // Each side is converted on its own with the given context's density, e.g. 8dp at density
        // 2.0 gives 16px.
        return new Thickness(
            context.DpToPixels((float) thickness.Left),
            context.DpToPixels((float) thickness.Top),
            context.DpToPixels((float) thickness.Right),
            context.DpToPixels((float) thickness.Bottom)
        );
    }

    /// <summary>
    /// The same for a MAUI thickness (the app's controls give those): dps to pixels, as the Forms
    /// thickness the older Android views take.
    /// </summary>
    public static Thickness ToAndroid(this Microsoft.Maui.Thickness thickness, global::Android.Content.Context context) =>
        thickness.ToFormsThickness().ToAndroid(context);
}
