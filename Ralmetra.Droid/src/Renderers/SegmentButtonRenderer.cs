/*
 * Draws a SegmentButton's background as a ripple over a rounded, bordered shape. A border-coloured
 * rounded layer sits underneath, and the background-coloured rounded layer is inset on top by the
 * border width. The background and UseAllCaps are applied on first attach, and the background is
 * rebuilt whenever BackgroundColor or BorderColor changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using AndroidColor = Android.Graphics.Color;
using Xamarin.Forms.Platform.Android;
using FormsButton = Microsoft.Maui.Controls.Button;
using AndroidColorStateList = Android.Content.Res.ColorStateList;
using Microsoft.Maui.Controls;


namespace Ralmetra.Droid.Renderers
{
    public class SegmentButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Amount subtracted from the background colour's luminosity to get the ripple colour.
        /// </summary>
        private const double LuminosityDelta = 0.12d;

        public SegmentButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsButton> e)
        {
            base.OnElementChanged(e);

            // The direct cast requires the element to be a SegmentButton or null; any other Button
            // type throws here.
            var segmentButton = (SegmentButton)e.NewElement;
            // Only on first attach; when a later element replaces an old one, background and caps
            // are not re-applied here.
            if (e.OldElement == null && segmentButton != null)
            {
                UpdateBackground(segmentButton);
                UpdateAllCaps(segmentButton);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var segmentButton = Element as SegmentButton;
            if (segmentButton == null)
            {
                return;
            }

            // Only these two properties rebuild the drawable; changes to Radius, BorderWidth or
            // UseAllCaps are not followed.
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackground(segmentButton);
            }
            else if (e.PropertyName == FormsButton.BorderColorProperty.PropertyName)
            {
                UpdateBackground(segmentButton);
            }
        }

        private void UpdateBackground(SegmentButton segmentButton)
        {
            // With no background colour the native background is left as it is.
            if (segmentButton.BackgroundColor == null)
            {
                return;
            }

            Control.Background = CreateBackgroundWithRippleEffect(segmentButton);
        }

        private void UpdateAllCaps(SegmentButton segmentButton)
        {
            if (segmentButton == null)
                return;

            Control.SetAllCaps(segmentButton.UseAllCaps);
        }

        private Drawable CreateBackgroundWithRippleEffect(SegmentButton segmentButton)
        {
            // The ripple colour is the background darkened by LuminosityDelta, while the content
            // keeps the unchanged colour (delta 0). With a null mask, the ripple is drawn against
            // the content's rounded shape.
            return new RippleDrawable(
                AndroidColorStateList.ValueOf(segmentButton.BackgroundColor.AddLuminosity((float)-LuminosityDelta).ToAndroid()),
                CreateDrawableWithRoundedCorners(segmentButton, 0d),
                null);
        }

        private Drawable CreateDrawableWithRoundedCorners(SegmentButton segmentButton, double differenceInLuminosity)
        {
            var gradientDrawable = new GradientDrawable();
            var formsColor = segmentButton.BackgroundColor;
            var radius = segmentButton.Radius.ToAndroid(Context);
            // The array holds x/y radius pairs for the top-left, top-right, bottom-right and
            // bottom-left corners, so Left, Top, Right and Bottom of Radius set those four corners
            // in that order.
            gradientDrawable.SetCornerRadii(new float[] { (float)radius.Left, (float)radius.Left, (float)radius.Top, (float)radius.Top, 
                (float)radius.Right, (float)radius.Right, (float)radius.Bottom, (float)radius.Bottom });
            gradientDrawable.SetColor((int)formsColor.AddLuminosity((float)-differenceInLuminosity).ToAndroid());

            var borderColor = segmentButton.BorderColor;
            // Both gradient stops use the border colour, giving a solid border-coloured layer.
            var gradientFrameDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom,
                new[] { (int)borderColor.ToAndroid(), (int)borderColor.ToAndroid() });
            gradientFrameDrawable.SetCornerRadii(new float[] { (float)radius.Left, (float)radius.Left, (float)radius.Top, (float)radius.Top, 
                (float)radius.Right, (float)radius.Right, (float)radius.Bottom, (float)radius.Bottom });

            var borderWidth = Context.ToPixels(segmentButton.BorderWidth);

            var layers = new LayerDrawable(new Drawable[] { gradientFrameDrawable, gradientDrawable });
            // Insetting layer 1, the fill, by the border width on all sides leaves a ring of the
            // frame layer visible as the border; the width is converted by Context.ToPixels and
            // truncated to int.
            layers.SetLayerInset(1, (int)borderWidth, (int)borderWidth, (int)borderWidth, (int)borderWidth);
            return layers;
        }
    }
}
