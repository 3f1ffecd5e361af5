namespace Ralmetra.Droid.Extensions
{
    public static class MauiColorExtensions
    {
        /// <summary>
        /// The theme's MAUI colour as the Forms colour the older Android views take.
        /// </summary>
        public static Xamarin.Forms.Color ToFormsColor(this Microsoft.Maui.Graphics.Color color)
        {
            return new Xamarin.Forms.Color(color.Red, color.Green, color.Blue, color.Alpha);
        }
    }
}
