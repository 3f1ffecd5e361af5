/*
 * Shows the shared RatingBar control as a native Android RatingBar. When an element is attached,
 * it copies the star count, step size and rating across and subscribes to native rating changes,
 * which write the new rating back to the element. Later, only changes to Rating flow from the
 * element to the native bar. On API level N only, a touch handler also sets the rating itself from
 * where the finger lifts and clears the pressed state on down and cancel.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Ralmetra.Droid.Renderers;

using AndroidRatingBar = global::Android.Widget.RatingBar;
using RatingBar = Ralmetra.Controls.RatingBar;

public class RatingBarRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<RatingBar, AndroidRatingBar>
    {
        /// <summary>
        /// The touch handler splits the control's width into this many equal bands, whatever
        /// NumStars is set to.
        /// </summary>
        private const float StarFieldWidthConstant = 5f;

        public RatingBarRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<RatingBar> e)
        {
            base.OnElementChanged(e);

            // The native bar is made once and reused; nothing is done when there is no new element.
            if (e.NewElement == null)
            {
                return;
            }

            // The native bar is created once and reused; later elements only receive new values
            // and handlers.
            if (Control == null)
            {
                var ratingBar = new AndroidRatingBar(Context);
                SetNativeControl(ratingBar);
            }

            Control.NumStars = e.NewElement.NumStarts;
            Control.StepSize = e.NewElement.StepSize;
            Control.Rating = e.NewElement.Rating;
            // Removing the handler before adding it keeps a single subscription when the reused
            // bar is attached to another element.
            Control.RatingBarChange -= OnRatingBarChange;
            Control.RatingBarChange += OnRatingBarChange;

            // Only on this one API level is the extra touch handling attached.
            if (Build.VERSION.SdkInt == BuildVersionCodes.N)
            {
                Control.Touch -= OnRatingBarTouch;
                Control.Touch += OnRatingBarTouch;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only Rating is synchronised here; star count and step size change only when a new
            // element is attached.
            if (e.PropertyName == RatingBar.RatingProperty.PropertyName)
            {
                var element = sender as global::Ralmetra.Controls.RatingBar;

                if (element != null)
                {
                    Control.Rating = element.Rating;
                }
            }
        }

        /// <summary>
        /// On lift, the x position picks a band. For example, x 230 on a 500-pixel bar gives
        /// 230/500 × 5 = 2.3, which truncates to 2, and adding 1 gives a rating of 3; x 0 gives 1.
        /// Down and Cancel events clear the pressed state.
        /// </summary>
        private void OnRatingBarTouch(object sender, View.TouchEventArgs e)
        {
            if (e.Event.Action == MotionEventActions.Up)
            {
                var touchPositionX = e.Event.GetX();
                var width = Control.Width;
                var starsf = (touchPositionX / width) * StarFieldWidthConstant;
                var stars = (int)starsf + 1;
                Control.Rating = stars;
            }

            if (e.Event.Action == MotionEventActions.Down)
            {
                Control.Pressed = false;
            }

            if (e.Event.Action == MotionEventActions.Cancel)
            {
                Control.Pressed = false;
            }
        }
        /// <summary>
        /// Writes each native change back to the element; the Rating property change that follows
        /// sets the native bar to the value it already holds.
        /// </summary>
        private void OnRatingBarChange(object sender, AndroidRatingBar.RatingBarChangeEventArgs e)
        {
            Element.Rating = e.Rating;
        }
    }
