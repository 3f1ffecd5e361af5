/*
 * Renders a ColoredProgressBar as a horizontal Android ProgressBar whose fill and track are tinted
 * from the element's ProgressColor and ProgressBackgroundColor. The colors and the starting
 * progress are applied when an element is attached. After that, only changes to the Progress
 * property reach the native bar, through UpdateProgress.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Ralmetra.Controls;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class ColoredProgressBarRenderer : ViewRenderer<ColoredProgressBar, ProgressBar>
    {
        #region FIELDS

        /// <summary>
        /// Keeps a reference to the native bar created by this renderer, which is also reachable as
        /// Control.
        /// </summary>
        private ProgressBar _progressBar;
        
        #endregion FIELDS

        #region METHODS

        public ColoredProgressBarRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ColoredProgressBar> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            // The native bar is created on the first attach only, and later element changes reuse
            // it.
            if (Control == null)
                SetNativeControl(_progressBar = new ProgressBar(Context, null, global::Android.Resource.Attribute.ProgressBarStyleHorizontal));

            ColoredProgressBar coloredProgressBar = e.NewElement;

            Control.Progress = Element.Progress;
            Control.ProgressDrawable = Context.GetDrawableCompat(2131165297);
            // The cast expects the drawable resource to be a LayerDrawable, and it throws if it is
            // not.
            LayerDrawable progressDrawable = (LayerDrawable)Control.ProgressDrawable;
            // Layer 0 is treated as the track and layer 1 as the fill.
            Drawable progressBackgroundDrawable = progressDrawable.GetDrawable(0);
            Drawable progressDrawableDrawable = progressDrawable.GetDrawable(1);
            // SrcAtop paints the progress color over the fill layer, only where that layer already
            // has pixels.
            progressDrawableDrawable.SetColorFilter(coloredProgressBar.ProgressColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
            // DstIn keeps the track layer's own pixels scaled by the color's alpha. A fully
            // transparent ProgressBackgroundColor therefore hides the track.
            progressBackgroundDrawable.SetColorFilter(coloredProgressBar.ProgressBackgroundColor.ToAndroid(), PorterDuff.Mode.DstIn);
            _progressBar.SetBackgroundColor(Color.Transparent);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only Progress is forwarded after attach. The colors are read in OnElementChanged.
            if (e.PropertyName == ColoredProgressBar.ProgressProperty.PropertyName)
            {
                if (sender is ColoredProgressBar coloredProgressBar)
                    UpdateProgress(coloredProgressBar);
            }
        }

        private void UpdateProgress(ColoredProgressBar coloredProgressBar)
        {
            Control.Progress = coloredProgressBar.Progress;
        }

        #endregion METHODS
    }
}
