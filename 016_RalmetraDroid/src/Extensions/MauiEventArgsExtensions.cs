using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Extensions
{
    /// <summary>
    /// EventArgsExtensions for the renderers of the app's MAUI elements.
    /// </summary>
    public static class MauiEventArgsExtensions
    {
        public static bool HasNewElement<TElement>(this ElementChangedEventArgs<TElement> args) where TElement : Microsoft.Maui.Controls.Element =>
            args.NewElement != null;

        public static bool HasOldElement<TElement>(this ElementChangedEventArgs<TElement> args) where TElement : Microsoft.Maui.Controls.Element =>
            args.OldElement != null;
    }
}
