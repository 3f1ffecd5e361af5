/*
 * Returns an element's existing Xamarin.Forms Android renderer, or creates one with the given
 * context, lays it out and attaches it.
 */
using Android.Content;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Extensions
{
    public static class VisualElementExtensions
    {
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement element, Context context)
        {
            var renderer = Platform.GetRenderer(element);
            return renderer
                .SomeNotNull()
                .ValueOr(() =>
                {
                    var newRenderer = Platform.CreateRendererWithContext(element, context);
                    newRenderer.UpdateLayout();
                    // Registering the renderer lets the next lookup find it instead of creating
                    // another.
                    Platform.SetRenderer(element, newRenderer);

                    return newRenderer;
                });
        }
    }
}
