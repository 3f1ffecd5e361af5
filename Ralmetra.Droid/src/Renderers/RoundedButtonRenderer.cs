/*
 * Hooks rounded-button drawing into Button rendering on Android. Each element change creates a
 * RoundedButtonImpl for the native control, with colour delegates that read the element's current
 * background and border colours. Only RoundedButton elements then get the oval background and a
 * text shadow. These are redrawn when the border colour, height or shadow colour changes. Disposal
 * releases the helper.
 */
using Android.Content;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using System.ComponentModel;
using Optional.Linq;
using Microsoft.Maui.Controls;
using Xamarin.Forms.Platform.Android;
using Ralmetra.Droid.Extensions;
using Android.Widget;
using AndroidX.Core.Content.Res;

namespace Ralmetra.Droid.Renderers
{
    public class RoundedButtonRenderer : ButtonRenderer
    {
        private Option<RoundedButtonImpl> _roundedButtonImpl;

        public RoundedButtonRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Button> e)
        {
            base.OnElementChanged(e);

            // The delegates read Element on each update, so the latest colours are used;
            // BorderWidth keeps the helper's default.
            _roundedButtonImpl = new RoundedButtonImpl(Control)
            {
                BackgroundColor = () => Element.BackgroundColor.ToFormsColor(),
                BorderColor = () => Element.BorderColor.ToFormsColor()
            }.Some();

            if (e.NewElement is RoundedButton)
                SetBackground();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (!(Element is RoundedButton))
                return;

            // Height is included because the oval's size is taken from the native button's
            // dimensions.
            if (e.PropertyName == Microsoft.Maui.Controls.Button.BorderColorProperty.PropertyName
                || e.PropertyName == VisualElement.HeightProperty.PropertyName
                || e.PropertyName == RoundedButton.ShadowColorProperty.PropertyName)
                SetBackground();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _roundedButtonImpl.MatchSome(rbi => rbi.Dispose());
                _roundedButtonImpl = Option.None<RoundedButtonImpl>();
            }
            base.Dispose(disposing);
        }

        private void SetBackground()
        {
            _roundedButtonImpl.MatchSome(rbi => rbi.UpdateBackground());
            Controls.MatchSome(controls =>
                controls.Item2.SetShadowLayer(2, 0, 1, controls.Item1.ShadowColor.ToAndroid()));
        }

        /// <summary>
        /// Pairs the element, cast to RoundedButton, with the native button. The cast throws for
        /// other element types, and SetBackground is reached only after the RoundedButton checks.
        /// </summary>
        private Option<(RoundedButton, global::Android.Widget.Button)> Controls => Element
            .SomeNotNull()
            .Map(e => (RoundedButton)e)
            .Merge(Control.SomeNotNull());
    }
}
