/*
 * An image button that colors its image with a cached PorterDuff filter, chosen from TintColor and
 * the enabled state. Each setter that affects color, and each image change, calls UpdateTintColor
 * again. Filters are kept per color, alpha and blend mode, and are disposed with the view. The
 * measured size ignores the parent: it uses WidthRequest and HeightRequest in dp, or 48 dp for
 * each side.
 */
using System.Collections.Concurrent;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Ralmetra.Droid.Extensions;
using Color = Xamarin.Forms.Color;
using Optional;

namespace Ralmetra.Droid.Renderers
{
    public class DroidImageButton : global::Android.Widget.ImageButton
    {
        /// <summary>
        /// A disabled button draws its tint at a quarter of the normal alpha.
        /// </summary>
        private const double DisabledAlpha = 0.25;
        private const double EnabledAlpha = 1.0;
        private const int DroidImageButtonSize = 48;

        private bool _isDisposed;

        /// <summary>
        /// Filters are cached by color, alpha multiplier and blend mode, so repeated updates reuse
        /// one Android object per combination.
        /// </summary>
        private readonly ConcurrentDictionary<(Color color, double alphaMultiplier, PorterDuff.Mode mode), PorterDuffColorFilter> _colorFilters =
            new ConcurrentDictionary<(Color color, double alphaMultiplier, PorterDuff.Mode mode), PorterDuffColorFilter>();

        /// <summary>
        /// Disabled buttons are dimmed by default.
        /// </summary>
        private bool _disablingChangesColor = true;
        private bool _isEnabled = true;
        private Color _tintColor = Color.Default;
        private bool _disableRippleEffect;

        public DroidImageButton(Context context) : base(context)
        {
            Init();
        }

        public DroidImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DroidImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected DroidImageButton(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // Unlike the usual Android wrapper constructor, this one also runs Init.
            Init();
        }

        /// <summary>
        /// For example: enabled gives 1.0; disabled gives 0.25, or 1.0 when DisablingChangesColor
        /// is false.
        /// </summary>
        protected double AlphaMultiplier => IsEnabled ? EnabledAlpha : (DisablingChangesColor ? DisabledAlpha : EnabledAlpha);

        public bool DisablingChangesColor
        {
            get => _disablingChangesColor;
            set
            {
                _disablingChangesColor = value;
                UpdateTintColor();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            // Setting this changes only the tint; the view's own Android Enabled state is not
            // touched.
            set
            {
                _isEnabled = value;
                UpdateTintColor();
            }
        }

        /// <summary>
        /// When set, a tap shows no ripple: the button has no background.
        /// </summary>
        public bool DisableRippleEffect
        {
            get => _disableRippleEffect;
            set
            {
                _disableRippleEffect = value;
                if (value)
                {
                    Background = null;
                }
                else
                {
                    SetBackgroundResource(Resource.Drawable.rounded_button);
                }
            }
        }

        /// <summary>
        /// The size asked for, in dp; where none (or none above 0) is asked for, the side is 48 dp.
        /// </summary>
        public Option<double> WidthRequest { get; set; }

        /// <summary>
        /// Same rule as WidthRequest: a missing or non-positive value gives 48 dp.
        /// </summary>
        public Option<double> HeightRequest { get; set; }

        public Color TintColor
        {
            get => _tintColor;
            set
            {
                _tintColor = value;
                UpdateTintColor();
            }
        }

        private void Init()
        {
            // The ripple background is on by default; DisableRippleEffect removes it.
            SetBackgroundResource(Resource.Drawable.rounded_button);
            UpdateTintColor();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;
                // The cached filters are Android objects, so each one is disposed before the cache
                // is cleared.
                foreach (var v in _colorFilters.Values)
                {
                    v.Dispose();
                }

                _colorFilters.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The base measure is skipped on purpose. The size is the requested one, else 48x48 dp,
        /// whatever the parent requests.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // For example: a WidthRequest of 0 or None gives 48 dp, and 30 gives 30 dp, each
            // converted to pixels by DpToPixels.
            var imageButtonWidth = Context.DpToPixels(WidthRequest.Filter(width => width > 0).ValueOr(DroidImageButtonSize));
            var imageButtonHeight = Context.DpToPixels(HeightRequest.Filter(height => height > 0).ValueOr(DroidImageButtonSize));
            SetMeasuredDimension(imageButtonWidth, imageButtonHeight);
        }

        public override void SetImageDrawable(Drawable drawable)
        {
            // A new image gets the current tint again.
            base.SetImageDrawable(drawable);
            UpdateTintColor();
        }

        public override void SetImageResource(int resId)
        {
            base.SetImageResource(resId);
            UpdateTintColor();
        }

        private PorterDuffColorFilter GetColorFilter(Color color, double alphaMultiplier, PorterDuff.Mode mode)
        {
            if (_colorFilters.ContainsKey((color, alphaMultiplier, mode)))
            {
                return _colorFilters[(color, alphaMultiplier, mode)];
            }

            // The filter color is the tint with its alpha multiplied; for example, a tint at full
            // alpha with a multiplier of 0.25 gives a quarter-opaque filter.
            var colorFilter = new PorterDuffColorFilter(color.MultiplyAlpha(alphaMultiplier).ToAndroid(), mode);
            _colorFilters[(color, alphaMultiplier, mode)] = colorFilter;
            return colorFilter;
        }

        internal void UpdateTintColor()
        {
            // No explicit tint: enabled shows the image as it is, and disabled is dimmed with
            // black Multiply only when DisablingChangesColor is set.
            if (TintColor == Color.Default)
            {
                if (IsEnabled)
                {
                    this.ClearColorFilter();
                    return;
                }

                if (DisablingChangesColor)
                {
                    SetColorFilter(GetColorFilter(Color.Black, AlphaMultiplier, PorterDuff.Mode.Multiply));
                }
                else
                {
                    this.ClearColorFilter();
                }

                return;
            }

            // An explicit tint replaces the image's colors (SrcIn) and keeps the image's shape;
            // when disabled, the tint also gets the lower alpha.
            SetColorFilter(GetColorFilter(TintColor, AlphaMultiplier, PorterDuff.Mode.SrcIn));
        }
    }
}
