/*
 * Adapts an AppCompat button to a SimpleButton element. The text is all caps when UseAllCaps is
 * set, text and background colours follow IsEnabled, the background is rounded with a ripple, and
 * compound drawables are cleared when the element has no image. OnElementChanged applies caps,
 * alignment and text colour for each new element. Later IsEnabled and CornerRadius changes reapply
 * only the affected parts, and GetDesiredSize clears the compound drawables again after each
 * measure. The element is cast to SimpleButton, and the cast throws for any other Button type.
 */
using Android.Graphics.Drawables;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using ButtonRenderer = Xamarin.Forms.Platform.Android.AppCompat.ButtonRenderer;

namespace Ralmetra.Droid.Renderers
{
    using global::Android.Content;

    public class SimpleButtonRenderer : ButtonRenderer
    {
        public SimpleButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Microsoft.Maui.Controls.Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            var view = (SimpleButton)Element;
            UpdateAllCaps(view);
            FixTextAlignment();
            SetTextColor();
        }

        private void UpdateAllCaps(SimpleButton view)
        {
            if (view == null)
            {
                return;
            }

            Control.SetAllCaps(view.UseAllCaps);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(SimpleButton.IsEnabled):
                    SetTextColor();
                    // Both text and background are rebuilt because each chooses its colour from
                    // the enabled state.
                    UpdateBackgroundColor();
                    break;
                case nameof(SimpleButton.CornerRadius):
                    UpdateBackground();
                    break;
            }
        }

        protected override void UpdateBackgroundColor()
        {
            if (Element == null || Control == null)
            {
                return;
            }

            var button = (SimpleButton)Element;
            var androidColor = Element.BackgroundColor.ToAndroid();
            // No disabled colour (None) means the normal background is used while disabled.
            var disabledColor = button.DisabledBackgroundColor.Map(color => color.ToAndroid()).ValueOr(androidColor);
            var enabledColor = Element.IsEnabled ? androidColor : disabledColor;

            // The fill is the chosen colour with CornerRadius converted from dp, so 8 dp becomes 8
            // times the screen density in pixels. It is then wrapped in a ripple that uses the
            // app's ripple colour and has no mask.
            var backgroundDrawable = new PaintDrawable(enabledColor);
            var cornerRadius = Context.DpToPixels(Element.CornerRadius);
            backgroundDrawable.SetCornerRadius(cornerRadius);
            var drawable = new RippleDrawable(global::Android.Content.Res.ColorStateList.ValueOf(Colors.RippleColor.ToAndroid()), backgroundDrawable, null);
            Control.SetBackground(drawable);
            Control.SetIncludeFontPadding(false);
        }

        private void SetTextColor()
        {
            if (Element == null || Control == null)
            {
                return;
            }

            var button = (SimpleButton)Element;
            // Without a DisabledTextColor, the control keeps whatever text colour the base
            // renderer set, in both states.
            if (button.DisabledTextColor == null)
            {
                return;
            }

            // The cast selects Button.TextColor rather than any member of the same name on
            // SimpleButton.
            Control.SetTextColor(button.IsEnabled ? ((Microsoft.Maui.Controls.Button)button).TextColor.ToAndroid() : button.DisabledTextColor.ToAndroid());
            Control.SetIncludeFontPadding(false);
        }

        public override Xamarin.Forms.SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            var result = base.GetDesiredSize(widthConstraint, heightConstraint);
            // The drawables are cleared again after each measure pass; the size returned is the
            // one computed before clearing.
            FixTextAlignment();
            return result;
        }

        private void FixTextAlignment()
        {
            // Merge pairs the control and the element, so the block runs only when both are
            // non-null.
            var view = Control.SomeNotNull().Merge(Element.SomeNotNull());
            view.MatchSome(controls =>
            {
                var (button, element) = controls;
                // When the element has an image, the compound drawables are left as the base
                // renderer set them.
                if (element.ImageSource == null)
                {
                    button.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
                    button.CompoundDrawablePadding = 0;
                }
            });
        }
    }
}
