/*
 * Renderer for a parallax background that the user cannot scroll directly. It intercepts and
 * consumes every touch, turns off over-scroll, and on the first ContentSize change hides the
 * scroll bars of its horizontal child.
 */
using System.ComponentModel;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class ParallaxBackgroundViewRenderer : ScrollViewRenderer
    {
        private HorizontalScrollView _hScrollView;

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null && Element == null)
                return;

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            e.NewElement.PropertyChanged += OnElementPropertyChanged;

            OverScrollMode = OverScrollMode.Never;
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property changes can arrive while the renderer is detached, so nothing happens
            // without an element and a controller.
            if(Element == null || Controller == null) return;
            
            // The null check on _hScrollView makes this setup run only once; the cast throws if
            // the first child is not a HorizontalScrollView.
            if (e.PropertyName == "ContentSize" && ChildCount > 0 && _hScrollView == null)
            {
                var child = GetChildAt(0);
                _hScrollView = (HorizontalScrollView) child;
                child.VerticalScrollBarEnabled = false;
                child.HorizontalScrollBarEnabled = false;
                child.OverScrollMode = OverScrollMode.Never;
            }
        }

        /// <summary>
        /// Returning true takes every touch away from the children, and OnTouchEvent then consumes
        /// it.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => true;

        public override bool OnTouchEvent(MotionEvent ev) => true;
    }
}
