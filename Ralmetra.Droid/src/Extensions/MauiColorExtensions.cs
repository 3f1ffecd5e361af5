namespace Ralmetra.Droid.Extensions
{
    public static class MauiColorExtensions
    {
        /// <summary>
        /// The theme's MAUI colour as the Forms colour the older Android views take; no colour
        /// (null) is the Forms default colour.
        /// </summary>
        public static Xamarin.Forms.Color ToFormsColor(this Microsoft.Maui.Graphics.Color color)
        {
            return color == null ? Xamarin.Forms.Color.Default : new Xamarin.Forms.Color(color.Red, color.Green, color.Blue, color.Alpha);
        }

        /// <summary>
        /// A MAUI thickness (the app's controls give those) as the Forms thickness the older Android
        /// views take.
        /// </summary>
        public static Xamarin.Forms.Thickness ToFormsThickness(this Microsoft.Maui.Thickness thickness)
        {
            return new Xamarin.Forms.Thickness(thickness.Left, thickness.Top, thickness.Right, thickness.Bottom);
        }
    }
}
