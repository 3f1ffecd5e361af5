/*
 * Builds and applies an oval background for a native Android button: a ripple whose content is a
 * bordered oval over a soft radial shadow. Colours and border width come from delegates that are
 * evaluated on each UpdateBackground call, so callers can bind them to live values. The built
 * drawable is cached together with the values it was made from and is rebuilt only when one of
 * them changes. Dispose releases the cached drawable and drops the button reference.
 */
using System;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using Ralmetra.Droid.Extensions;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    internal class RoundedButtonImpl : IDisposable
    {
        #region const

        private const int StartColor = 0x33000000; // black, 20% alpha
        private const int EndColor = 0x19000000;   // black, 10% alpha
        /// <summary>
        /// Luminosity amount subtracted from the background colour to get the ripple colour.
        /// </summary>
        private const double LuminosityLevel = 0.12;
        /// <summary>
        /// Extra pixels added to half the button width to form the shadow's gradient radius.
        /// </summary>
        private const int ShadowLayerGradientRadiusConstant = 5;
        /// <summary>
        /// Default border width, used until BorderWidth is replaced.
        /// </summary>
        private const int ContentLayerStrokeWidth = 5;

        #endregion


        #region fields

        /// <summary>
        /// Cache holding the background colour, border colour, border width and the drawable built
        /// from them.
        /// </summary>
        private Option<(Color, Color, int, Drawable)> _backgroundDrawable;
        private Option<global::Android.Widget.Button> _button;
        private bool _isDisposed;

        #endregion


        #region ctor, properties

        public RoundedButtonImpl(global::Android.Widget.Button button)
        {
            // A null button fails at once instead of leaving an empty option.
            _button = (button ?? throw new ArgumentNullException(nameof(button))).Some();
            InitProperties();
        }

        public Func<Color> BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                this.SetFuncProperty(ref _backgroundColor, value);
            }
        }

        public Func<Color> BorderColor
        {
            get => _borderColor;
            set
            {
                this.SetFuncProperty(ref _borderColor, value);
            }
        }

        /// <summary>
        /// The border's width in pixels.
        /// </summary>
        public Func<int> BorderWidth
        {
            get => _borderWidth;
            set
            {
                this.SetFuncProperty(ref _borderWidth, value);
            }
        }

        #endregion

        private void InitProperties()
        {
            // The defaults give a white oval with a 5-pixel black border until callers replace the
            // delegates.
            BackgroundColor = () => Color.White;
            BorderColor = () => Color.Black;
            BorderWidth = () => ContentLayerStrokeWidth;
        }

        internal void UpdateBackground()
        {
            var bgColor = BackgroundColor();
            var borderColor = BorderColor();
            var borderWidth = BorderWidth();

            // The cached drawable is kept only while both colours and the border width match; any
            // change builds a new one.
            _backgroundDrawable = _backgroundDrawable
                    .Where(x => x.Item1 == bgColor && x.Item2 == borderColor && x.Item3 == borderWidth)
                    .Or(() => (
                            bgColor,
                            borderColor,
                            borderWidth,
                            CreateBackgroundWithRippleEffect()));

            _backgroundDrawable
                .Map(x => x.Item4)
                .MatchSome(drawable =>
                {
                    // The background is assigned on every call, even when the cached drawable is
                    // reused.
                    _button.MatchSome(v => v.Background = drawable);
                });
        }

        private LayerDrawable CreateOvalDrawable(double differenceInLuminosity)
        {
            // The size comes from the button's current layout, so before layout both values are 0
            // and the ovals get zero size.
            int w = _button.Map(b => b.Width).ValueOrDefault();
            int h = _button.Map(b => b.Height).ValueOrDefault();

            GradientDrawable shadowLayer = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new[] { StartColor, EndColor });

            shadowLayer.SetShape(ShapeType.Oval);
            shadowLayer.SetSize(w, h);
            shadowLayer.SetGradientCenter(w, h);
            // For a 100-pixel-wide button the radial shadow reaches 100 / 2 + 5 = 55 pixels.
            shadowLayer.SetGradientRadius(w / 2f + ShadowLayerGradientRadiusConstant);
            shadowLayer.SetGradientType(GradientType.RadialGradient);

            GradientDrawable contentLayer = new GradientDrawable();
            contentLayer.SetShape(ShapeType.Oval);
            contentLayer.SetSize(w, h);
            contentLayer.SetColor(BackgroundColor().AddLuminosity(-differenceInLuminosity).ToAndroid());
            contentLayer.SetStroke(BorderWidth(), BorderColor().ToAndroid());

            LayerDrawable layerDrawable = new LayerDrawable(new Drawable[] { shadowLayer, contentLayer });

            // The shadow is inset 1 pixel from the top and the content 1 pixel from the bottom, so
            // the shadow shows as a thin edge below the oval.
            layerDrawable.SetLayerInset(0, 0, 1, 0, 0);
            layerDrawable.SetLayerInset(1, 0, 0, 0, 1);

            return layerDrawable;
        }

        private Drawable CreateBackgroundWithRippleEffect()
        {
            // The ripple colour is the background darkened by 0.12 luminosity. The content oval
            // uses a difference of 0, so it keeps the exact background colour. No separate mask is
            // given.
            return new RippleDrawable(
                ColorStateList.ValueOf(BackgroundColor().AddLuminosity(-LuminosityLevel).ToAndroid()),
                CreateOvalDrawable(0),
                null);
        }
        public void Dispose()
        {
            // Calls after the first do nothing.
            if (_isDisposed)
                return;

            _isDisposed = true;

            _backgroundDrawable.MatchSome(x => x.Item4.Dispose());
            _backgroundDrawable = Option.None<(Color, Color, int, Drawable)>();
            // With the button cleared, later background updates have no view to assign to.
            _button = Option.None<global::Android.Widget.Button>();
        }

        private Func<Color> _backgroundColor;
        private Func<Color> _borderColor;
        private Func<int> _borderWidth;
    }
}
