/*
 * A button whose rounded background is drawn by RoundedButtonImpl. The helper reads this button's
 * background colour, border colour and border width through delegates each time it redraws.
 * Changing those properties or IsSelected triggers a redraw, with IsSelected switching the border
 * between RalmetraLightGreen and white. ShadowMauiColor adds or clears a shadow under the title.
 * Dispose releases the helper, after which background updates do nothing.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using global::Android.Content;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Widget;
    using Optional;
    using Ralmetra.Droid.Extensions;
    using Microsoft.Maui.Platform;

    public class DroidRoundedButton : Button
    {
        /// <summary>
        /// Empty after Dispose, which turns every background update into a no-op.
        /// </summary>
        private Option<RoundedButtonImpl> _roundedButtonImpl;
        private bool _isSelected;
        /// <summary>
        /// Default border width in pixels.
        /// </summary>
        private int _borderWidth = 5;
        private Option<Microsoft.Maui.Graphics.Color> _shadowMauiColor;
        private Xamarin.Forms.Color _backgroundColor = Xamarin.Forms.Color.White;
        private Xamarin.Forms.Color _borderColor = Xamarin.Forms.Color.White;

        public DroidRoundedButton(Context context) : base(context)
        {
            Init();
        }

        public DroidRoundedButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidRoundedButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(
            context,
            attrs,
            defStyleAttr)
        {
            Init();
        }

        public DroidRoundedButton(Context context,
            IAttributeSet attrs,
            int defStyleAttr,
            int defStyleRes) : base(
            context,
            attrs,
            defStyleRes)
        {
            Init();
        }

        protected DroidRoundedButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                _roundedButtonImpl.MatchSome(rbi => rbi.UpdateBackground());
            }
        }

        public Xamarin.Forms.Color BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                _roundedButtonImpl.MatchSome(rbi => rbi.UpdateBackground());
            }
        }

        /// <summary>
        /// The border's width in pixels.
        /// </summary>
        public int BorderWidth
        {
            get => _borderWidth;
            set
            {
                _borderWidth = value;
                UpdateBackground();
            }
        }

        /// <summary>
        /// The shadow under the button's title, in this colour; with none the title has no shadow.
        /// </summary>
        public Option<Microsoft.Maui.Graphics.Color> ShadowMauiColor
        {
            get => _shadowMauiColor;
            set
            {
                _shadowMauiColor = value;
                // A radius of 2 with a 1-pixel downward offset draws the shadow; a radius of 0
                // with a transparent colour removes it.
                value.Match(
                    color => SetShadowLayer(2, 0, 1, color.ToPlatform()),
                    () => SetShadowLayer(0, 0, 0, global::Android.Graphics.Color.Transparent));
            }
        }

        /// <summary>
        /// The button's icon, shown before its title (a round button with no title shows only it).
        /// </summary>
        public void SetImageDrawable(global::Android.Graphics.Drawables.Drawable drawable) =>
            SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);

        /// <summary>
        /// Draws the background again, as its oval follows the button's size.
        /// </summary>
        public void UpdateBackground() => _roundedButtonImpl.MatchSome(rbi => rbi.UpdateBackground());

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Goes through the BorderColor setter, so a change of selection also redraws the
                // background.
                BorderColor = value
                    ? Ralmetra.Constants.Colors.RalmetraLightGreen.ToFormsColor()
                    : Xamarin.Forms.Color.White;
            }
        }

        private void Init()
        {
            // Delegates rather than values let the helper pick up later property changes on each
            // UpdateBackground.
            var roundedButtonImpl = new RoundedButtonImpl(this)
            {
                BackgroundColor = () => BackgroundColor,
                BorderColor = () => BorderColor,
                BorderWidth = () => BorderWidth,
            };
            // Drawn once here so the button starts with the default white background and border.
            roundedButtonImpl.UpdateBackground();
            _roundedButtonImpl = roundedButtonImpl.Some();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the helper and clears it so later setter calls skip it.
                _roundedButtonImpl.MatchSome(rbi => rbi.Dispose());
                _roundedButtonImpl = Option.None<RoundedButtonImpl>();
            }

            base.Dispose(disposing);
        }
    }
}
