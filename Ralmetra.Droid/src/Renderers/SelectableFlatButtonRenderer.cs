/*
 * Gives SelectableFlatButton a rounded ripple background whose base colour is BackgroundColor when
 * IsSelected is true and UnSelectedBackgroundColor otherwise. It is rebuilt on attach and whenever
 * one of those three properties changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms.Platform.Android;


namespace Ralmetra.Droid.Renderers
{
    public class SelectableFlatButtonRenderer : FlatButtonRenderer
    {
        public SelectableFlatButtonRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Pairs the element, cast to SelectableFlatButton, with the native button; the cast throws
        /// if the element is another FlatButton type. Updates are reached through MatchSome on this
        /// pair.
        /// </summary>
        private Option<(SelectableFlatButton, AppCompatButton)> Controls =>
            Element.SomeNotNull().Map(e => (SelectableFlatButton) e)
                .Merge(Control.SomeNotNull());

        protected override void OnElementChanged(ElementChangedEventArgs<FlatButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            Controls.MatchSome(controls =>
            {
                UpdateRippleBackground(controls.Item1, controls.Item2);
            });
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            Controls.MatchSome(controls =>
            {
                switch (e.PropertyName)
                {
                    case nameof(SelectableFlatButton.IsSelected):
                    case nameof(SelectableFlatButton.BackgroundColor):
                    case nameof(SelectableFlatButton.UnSelectedBackgroundColor):
                        UpdateRippleBackground(controls.Item1, controls.Item2);
                        break;
                }
            });
        }

        private void UpdateRippleBackground(SelectableFlatButton forms, AppCompatButton native)
        {
            var color = forms.IsSelected
                ? forms.BackgroundColor
                : forms.UnSelectedBackgroundColor;

            var bkg = new PaintDrawable(color.ToAndroid());
            // Corners are rounded to 4 dp converted to pixels.
            bkg.SetCornerRadius((float)Context.DpToPixels(4));

            // A light gray ripple over the coloured drawable; with a null mask the ripple follows
            // the content's shape.
            var ripple = new RippleDrawable(ColorStateList.ValueOf(global::Android.Graphics.Color.LightGray), bkg, null);
            native.SetBackground(ripple);

            // Clearing the StateListAnimator removes the button's default press elevation
            // animation.
            native.StateListAnimator = null;
        }
    }
}
