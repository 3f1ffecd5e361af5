using Android.Content;
using Xamarin.Forms.Platform.Android;
using VisualElement = Microsoft.Maui.Controls.VisualElement;

namespace Ralmetra.Droid.Extensions
{
    public static class MauiVisualElementExtensions
    {
        /// <summary>
        /// The renderer of one of the app's MAUI elements: the one already set for it, else a new
        /// one, laid out and set, so that later calls find it.
        /// </summary>
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement element, Context context)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
            {
                renderer = Platform.CreateRendererWithContext(element, context);
                renderer.UpdateLayout();
                Platform.SetRenderer(element, renderer);
            }

            return renderer;
        }
    }
}
