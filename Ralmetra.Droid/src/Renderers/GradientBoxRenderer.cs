/*
 * Replaces the native background of every BoxView with the gradient_transparent drawable whenever
 * a new element is attached.
 */
using Android.Content;
using Ralmetra.Droid;
using Ralmetra.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(BoxView), typeof(GradientBoxRenderer))]

namespace Ralmetra.Droid.Renderers
{
    public class GradientBoxRenderer : BoxRenderer
    {
        public GradientBoxRenderer(Context context) : base(context)
        {
        }
    
        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            // Applied after the base setup for each new element; when the element is cleared, the
            // background is left as it was.
            SetBackgroundResource(Resource.Drawable.gradient_transparent);
        }
    }
}
