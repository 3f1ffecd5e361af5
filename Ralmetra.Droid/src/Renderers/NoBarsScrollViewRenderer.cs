/*
 * Scroll view renderer that turns off the over-scroll glow and, once its content has a size, hides
 * the scroll bars of its first native child.
 */
using System.ComponentModel;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class NoBarsScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // An old element with no current one means the renderer is being detached, so there is
            // no new element to subscribe to.
            if (e.OldElement != null && Element == null)
                return;

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            e.NewElement.PropertyChanged += OnElementPropertyChanged;

            OverScrollMode = OverScrollMode.Never;
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This runs on every ContentSize change because the child may not exist until the
            // content has been laid out.
            if (e.PropertyName == "ContentSize" && ChildCount > 0)
            {
                var child = GetChildAt(0);
                child.VerticalScrollBarEnabled = false;
                child.HorizontalScrollBarEnabled = false;
                child.OverScrollMode = OverScrollMode.Never;
            }
        }
    }
}
