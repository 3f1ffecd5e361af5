/*
 * Styles and positions onboarding hint overlays: each class implements IOnViewInflateListener and,
 * once the overlay is inflated, fills and styles the TextView with id message, draws the highlight
 * rect and arrow through view extensions, and places the RelativeLayout with id layout by setting
 * its margins. FiltersOnBoarding and AboveOptionOnBoarding read the target view's center and size
 * in their constructors and keep those numbers; they are not refreshed at inflate time. The other
 * listeners compute margins in dp from IScreenInfo and convert them with DpToPixels. Each child
 * lookup is wrapped in an Option, so a missing child skips that step instead of throwing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Showcase.Interfaces;
using Ralmetra.Droid.Showcase.Utils;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Theme;
using Optional;
using Optional.Collections;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.Content;

using Thickness = Xamarin.Forms.Thickness;

namespace Ralmetra.Droid.Controls.OnBoardingListeners
{
    /// <summary>
    /// Puts the hint box just below the target view, with the box's right edge lined up with the
    /// target's right edge.
    /// </summary>
    public class FiltersOnBoarding : IOnViewInflateListener
    {
        private readonly string _text;
        /// <summary>
        /// Target center in the coordinates ShowcaseUtils.GetCenter returns; together with the
        /// stored width and height it fixes the position for the life of this listener.
        /// </summary>
        private readonly Point _viewCenter;
        private readonly int _androidViewHeight;
        private readonly int _androidViewWidth;

        /// <summary>
        /// Gives None when the inflated view has no child with id message, so the styling block in
        /// OnViewInflated is skipped.
        /// </summary>
        private static Option<TextView> TextView(View view)
        {
            return view.FindViewById<TextView>(Resource.Id.message).SomeNotNull();
        }

        private static Option<RelativeLayout> Layout(View view) =>
            view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull();

        public FiltersOnBoarding(View androidView, string text)
        {
            if (androidView == null) throw new ArgumentNullException(nameof(androidView));
            _text = text ?? throw new ArgumentNullException(nameof(text));
            // Height and Width are read here, once. If the target has not been laid out yet they
            // are zero, and the margins collapse onto its center.
            _viewCenter = ShowcaseUtils.GetCenter(Xamarin.Essentials.Platform.CurrentActivity, androidView, true);
            _androidViewHeight = androidView.Height;
            _androidViewWidth = androidView.Width;
        }

        public void OnViewInflated(View view)
        {
            TextView(view)
                .MatchSome(tv =>
                {
                    var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

                    tv.Text = _text;
                    tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                    tv.Gravity = GravityFlags.CenterHorizontal;
                    tv.SetTextColor(AppTheme.Current.OnBoardingTextColor.ToAndroid());
                    tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
                });

            // The rect and the arrow take their look from AppTheme.Current at inflate time, not
            // from a value stored in the constructor.
            view.SetOnBoardingRect(AppTheme.Current.IsLight);
            view.SetOnBoardingArrow(AppTheme.Current.IsLight);
            Layout(view)
                .FlatMap(layout => layout.LayoutParameters.SomeNotNull())
                .MatchSome(lp =>
                {
                    var layoutParams = (RelativeLayout.LayoutParams)lp;
                    // These margins are cast to int and assigned without DpToPixels, so they stay
                    // in the units of the stored center and IScreenInfo.Size.
                    var margin = CalculateMargin();
                    layoutParams.TopMargin = (int)margin.Top;
                    layoutParams.RightMargin = (int)margin.Right;
                });
        }

        /// <summary>
        /// Top is the target's bottom edge: center Y plus half the height. Right is the gap between
        /// the target's right edge and the screen edge. Example: screen width 1080, center X 900,
        /// width 120 gives right 1080 - 900 - 60 = 120; center Y 200, height 80 gives top 240. The
        /// halves use integer division, so a width of 121 also subtracts 60.
        /// </summary>
        private Thickness CalculateMargin()
        {
            double screenWidth = IoCContainer.Instance.Resolve<IScreenInfo>().Size.Width;
            int layoutAbsoluteTop = _viewCenter.Y + _androidViewHeight / 2;
            double rightMargin = screenWidth - _viewCenter.X - _androidViewWidth / 2;

            return new Thickness(0, layoutAbsoluteTop, rightMargin, 0);
        }
    }

    /// <summary>
    /// Shows a fixed localized hint near the bottom-right corner. The margins are measured in dp
    /// from the screen insets.
    /// </summary>
    public class PlayerLeftToPlayOnBoarding : IOnViewInflateListener
    {
        /// <summary>
        /// Base gaps in dp, before the navigation bar and content padding adjustments.
        /// </summary>
        private const int BaseMarginBottom = 22;
        private const int BaseMarginRight = 16;

        public void OnViewInflated(View view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            var relativeLayout = view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull();

            relativeLayout.MatchSome(layout =>
            {
                // The cast runs before SomeNotNull. Null params give None and skip the block, but
                // params of another type throw here.
                var lp = (RelativeLayout.LayoutParams)layout.LayoutParameters;
                var layoutParams = lp.SomeNotNull();

                layoutParams.MatchSome(parameters =>
                {
                    var margin = CalculateMargin();
                    // CalculateMargin works in dp; DpToPixels turns each value into pixels for the
                    // layout params.
                    parameters.BottomMargin = view.Context.DpToPixels(margin.Bottom);
                    parameters.RightMargin = view.Context.DpToPixels(margin.Right);
                });
            });

            view.SetOnBoardingRect(AppTheme.Current.IsLight);
            view.SetOnBoardingArrow(AppTheme.Current.IsLight);

            var textView = view.FindViewById<TextView>(Resource.Id.message).SomeNotNull();

            textView.MatchSome(tv =>
            {
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                tv.Text = StringResources.OnBoarding_PlayerLeftToPlay;

                tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                tv.Gravity = GravityFlags.CenterHorizontal;
                tv.SetTextColor(AppTheme.Current.OnBoardingTextColor.ToAndroid());
                tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
            });
        }

        /// <summary>
        /// Example: with fullscreen support, a 48 dp bottom navigation bar and
        /// ContentPadding.Bottom 0, the bottom margin is 22 + 48 - 0 = 70. Without fullscreen
        /// support the offset is default (zero), giving 22 - ContentPadding.Bottom. With
        /// RightPadding 24 and ContentPadding.Right 0, the right margin is 16 + 24 = 40.
        /// </summary>
        private Thickness CalculateMargin()
        {
            var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

            var bottomOffset = screenInfo.HasFullscreenSupport ? screenInfo.CurrentBottomNavigationBarHeight : default;
            var marginBottom = BaseMarginBottom + bottomOffset - screenInfo.ContentPadding.Bottom;

            var rightOffset = screenInfo.RightPadding - screenInfo.ContentPadding.Right;
            var marginRight = BaseMarginRight + rightOffset;
            return new Thickness(0, 0, marginRight, marginBottom);
        }
    }

    /// <summary>
    /// Puts the hint box above the target, centered on its X. The gap above the target grows or
    /// shrinks with the number of lines the message wraps to.
    /// </summary>
    public class AboveOptionOnBoarding : IOnViewInflateListener
    {
        /// <summary>
        /// Gap in dp that fits a message of BaseTextViewLineCount lines. Each extra line adds one
        /// line height in pixels.
        /// </summary>
        private const int BaseOffsetInDp = 72;
        private const int BaseTextViewLineCount = 3;

        private readonly string _text;
        private readonly Point _viewCenter;
        private readonly int _androidViewHeight;

        private static Option<TextView> TextView(View view) =>
            view.FindViewById<TextView>(Resource.Id.message)
                .SomeNotNull();

        private static Option<RelativeLayout> Layout(View view) =>
            view.FindViewById<RelativeLayout>(Resource.Id.layout)
                .SomeNotNull();

        /// <summary>
        /// Adds up the left and right padding of margin_layout, or returns 0 when it is absent. The
        /// text is then measured against the width left inside that padding.
        /// </summary>
        private static int GetMessageHorizontalMargin(View view)
        {
            var layoutWithMargin = view.FindViewById<FrameLayout>(Resource.Id.margin_layout).SomeNotNull();

            return layoutWithMargin
                .Map(x => x.PaddingLeft + x.PaddingRight)
                .ValueOr(default(int));
        }

        /// <summary>
        /// Measures the message at most the available width and with unlimited height, then turns
        /// the measured height into a line count. The result is the 72 dp base plus one line height
        /// for each line beyond three. Example: line height 40 px and measured height 200 px give 5
        /// lines, so 2 extra lines add 80 px. Two lines give -1 and take 40 px off the base. A
        /// missing TextView, Paint or FontMetrics falls back to the plain base. The double result
        /// is truncated to int by the outer cast.
        /// </summary>
        private static int CalculateViewOffset(View view, int layoutWidth) =>
            (int)TextView(view)
                .FlatMap(tv => tv.Paint.SomeNotNull().FlatMap(paint => paint.GetFontMetrics().SomeNotNull()).Map(metrics =>
                {
                    // One line's height is taken from the font metrics, bottom minus top, rounded
                    // down to whole pixels.
                    var lineHeight = Math.Floor(metrics.Bottom - metrics.Top);

                    // A zero line height would make the division below meaningless, so the plain
                    // base offset is used instead.
                    if (lineHeight == 0)
                    {
                        return view.Context.DpToPixels(BaseOffsetInDp);
                    }

                    var measuredViewMargin = GetMessageHorizontalMargin(view);

                    var widthSpec = View.MeasureSpec.MakeMeasureSpec(layoutWidth - measuredViewMargin,
                        MeasureSpecMode.AtMost);
                    var heightSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);

                    tv.Measure(widthSpec, heightSpec);

                    // Ceiling counts a partly filled last line as a whole line, e.g. 210 / 40 =
                    // 5.25 becomes 6.
                    var measuredTextViewLines = (int)Math.Ceiling((double)tv.MeasuredHeight / lineHeight);
                    var additionalLines = measuredTextViewLines - BaseTextViewLineCount;
                    var baseOffsetInPixels = view.Context.DpToPixels(BaseOffsetInDp);
                    return baseOffsetInPixels + (additionalLines * lineHeight);
                }))
                .ValueOr(view.Context.DpToPixels(BaseOffsetInDp));

        /// <summary>
        /// Stores only the center and the height. The horizontal position uses the overlay layout's
        /// own width, not the target's width.
        /// </summary>
        public AboveOptionOnBoarding(View androidView, string text)
        {
            if (androidView == null) throw new ArgumentNullException(nameof(androidView));
            _text = text ?? throw new ArgumentNullException(nameof(text));
            _viewCenter = ShowcaseUtils.GetCenter(Xamarin.Essentials.Platform.CurrentActivity, androidView, true);
            _androidViewHeight = androidView.Height;
        }

        public void OnViewInflated(View view)
        {
            TextView(view)
                .MatchSome(tv =>
                {
                    var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();

                    tv.Text = _text;
                    tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                    tv.Gravity = GravityFlags.CenterHorizontal;
                    tv.SetTextColor(AppTheme.Current.OnBoardingTextColor.ToAndroid());
                    tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
                });

            view.SetOnBoardingRect(AppTheme.Current.IsLight);
            view.SetOnBoardingArrow(AppTheme.Current.IsLight);
            Layout(view)
                .FlatMap(layout => layout.LayoutParameters.SomeNotNull())
                .MatchSome(lp =>
                {
                    // The same cast rule as in FiltersOnBoarding applies. Both margins below take
                    // the layout's LayoutParams.Width as the width to center and measure with.
                    var layoutParams = (RelativeLayout.LayoutParams)lp;
                    layoutParams.TopMargin = LayoutTopMargin(view, layoutParams.Width);
                    layoutParams.LeftMargin = LayoutLeftMargin(layoutParams.Width);
                });
        }

        /// <summary>
        /// Shifts the box left by half its width so its middle sits on the target's center X.
        /// Example: center X 540, width 400 gives 340.
        /// </summary>
        private int LayoutLeftMargin(int layoutWidth)
        {
            int layoutDesiredLeft = _viewCenter.X - layoutWidth / 2;
            return layoutDesiredLeft;
        }

        /// <summary>
        /// Subtracts the whole target height from the center Y, then the text-dependent offset.
        /// Example: center Y 1200, height 100, offset 216 gives 884.
        /// </summary>
        private int LayoutTopMargin(View view, int layoutWidth)
        {
            int receivedBoundsTop = _viewCenter.Y;
            int layoutDesiredTop = receivedBoundsTop - _androidViewHeight - CalculateViewOffset(view, layoutWidth);
            return layoutDesiredTop;
        }
    }

    /// <summary>
    /// Holds the theme flag for the viewer hints. Subclasses read IsLightTheme when OnViewInflated
    /// runs, so SetIsLightTheme takes effect only if it is called before inflation.
    /// </summary>
    abstract class ViewerOnBoarding
    {
        protected bool IsLightTheme { get; private set; }

        protected ViewerOnBoarding(bool isLightTheme)
        {
            IsLightTheme = isLightTheme;
        }

        public void SetIsLightTheme(bool isLight)
        {
            IsLightTheme = isLight;
        }
    }

    /// <summary>
    /// Top-right hint with fixed HTML-formatted text. Its margins come from IScreenInfo in dp.
    /// </summary>
    class ViewerSettingsOnBoarding : ViewerOnBoarding, IOnViewInflateListener
    {
        private const int BaseMarginTop = 50;
        private const int BaseMarginRight = 12;

        public ViewerSettingsOnBoarding(bool isLightTheme)
            : base(isLightTheme)
        {
        }

        public void OnViewInflated(View view)
        {
            view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull().MatchSome(layout =>
            {
                var lp = (RelativeLayout.LayoutParams)layout.LayoutParameters;
                var margin = CalculateMargin();
                lp.TopMargin = view.Context.DpToPixels(margin.Top);
                lp.RightMargin = view.Context.DpToPixels(margin.Right);
            });

            view.SetOnBoardingRect(IsLightTheme);
            view.SetOnBoardingArrow(IsLightTheme);

            view.FindViewById<TextView>(Resource.Id.message).SomeNotNull().MatchSome(tv =>
            {
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                tv.TextFormatted = StringExtensions.GetFormattedHtml(StringResources.OnBoarding_ViewerSettings);

                tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                tv.Gravity = GravityFlags.CenterHorizontal;

                // The color comes from the stored flag through LightColors or DarkColors, not from
                // AppTheme.Current.
                tv.SetTextColor(IsLightTheme
                    ? LightColors.OnBoardingTextColor.ToAndroid()
                    : DarkColors.OnBoardingTextColor.ToAndroid());
                tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
            });
        }

        /// <summary>
        /// The status bar height is added only with fullscreen support. The right margin depends on
        /// which side the navigation bar is on. Example: fullscreen with a 24 dp status bar gives
        /// top 74. With the bar on the left and ContentPadding.Right 0, right is 12. With the bar
        /// elsewhere, RightPadding 48 and ContentPadding.Right 0, right is 60.
        /// </summary>
        private Thickness CalculateMargin()
        {
            var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

            var topOffset = screenInfo.HasFullscreenSupport
                ? BaseMarginTop + screenInfo.StatusBarHeightDp
                : BaseMarginTop;
            var rightOffset = screenInfo.IsNavigationBarOnLeft
                ? screenInfo.ContentPadding.Right
                : screenInfo.RightPadding - screenInfo.ContentPadding.Right;
            var marginRight = BaseMarginRight + rightOffset;

            return new Thickness(0, topOffset, marginRight, 0);
        }
    }

    /// <summary>
    /// Bottom-left hint. It also swaps the margin_layout background for a card drawable picked by
    /// the theme flag.
    /// </summary>
    class BookPositionOnBoarding : ViewerOnBoarding, IOnViewInflateListener
    {
        private const int BaseMarginBottom = 24;
        private const int BaseMarginLeft = 20;

        public BookPositionOnBoarding(bool isLightTheme) :
            base(isLightTheme)
        {
        }

        public void OnViewInflated(View view)
        {
            view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull().MatchSome(layout =>
            {
                var lp = (RelativeLayout.LayoutParams)layout.LayoutParameters;
                var margin = CalculateMargin();
                lp.BottomMargin = view.Context.DpToPixels(margin.Bottom);
                lp.LeftMargin = view.Context.DpToPixels(margin.Left);
            });

            view.FindViewById<FrameLayout>(Resource.Id.margin_layout).SomeNotNull().MatchSome(layout =>
            {
                // Chooses the day or night card drawable. It is loaded against CurrentActivity,
                // not the inflated view's context.
                var background =
                    IsLightTheme ? Resource.Drawable.book_position_card : Resource.Drawable.book_position_card_night;
                layout.Background =
                    ContextCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity, background);
            });

            // Unlike the other listeners, SetOnBoardingRect is not called here. The card
            // background set above is the only box styling.
            view.SetOnBoardingArrow(IsLightTheme);

            view.FindViewById<TextView>(Resource.Id.message).SomeNotNull().MatchSome(tv =>
            {
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                tv.TextFormatted = StringExtensions.GetFormattedHtml(StringResources.OnBoarding_BookPosition);

                tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                tv.Gravity = GravityFlags.CenterHorizontal;
                tv.SetTextColor(IsLightTheme
                    ? LightColors.OnBoardingTextColor.ToAndroid()
                    : DarkColors.OnBoardingTextColor.ToAndroid());
                tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
            });
        }

        /// <summary>
        /// Example: fullscreen with a 48 dp navigation bar and ContentPadding.Bottom 0 gives bottom
        /// 72. With the bar on the left, LeftPadding 48 and ContentPadding.Left 48, left is 20.
        /// With the bar elsewhere, left is 20 + LeftPadding.
        /// </summary>
        private Thickness CalculateMargin()
        {
            var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

            var bottomOffset = screenInfo.HasFullscreenSupport ? screenInfo.CurrentBottomNavigationBarHeight : 0;
            var marginBottom = BaseMarginBottom + bottomOffset - screenInfo.ContentPadding.Bottom;

            var leftOffset = screenInfo.IsNavigationBarOnLeft
                ? screenInfo.LeftPadding - screenInfo.ContentPadding.Left
                : screenInfo.LeftPadding;
            var marginLeft = BaseMarginLeft + leftOffset;
            return new Thickness(marginLeft, 0, 0, marginBottom);
        }
    }

    /// <summary>
    /// Bottom-right hint with fixed text. Its right margin follows the same rule as
    /// ViewerSettingsOnBoarding, and its bottom margin the same rule as BookPositionOnBoarding.
    /// </summary>
    class LeftTextOnBoarding : ViewerOnBoarding, IOnViewInflateListener
    {
        private const int BaseMarginBottom = 24;
        private const int BaseMarginRight = 20;

        public LeftTextOnBoarding(bool isLightTheme)
            : base(isLightTheme)
        {
        }

        public void OnViewInflated(View view)
        {
            view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull().MatchSome(layout =>
            {
                var lp = (RelativeLayout.LayoutParams)layout.LayoutParameters;
                var margin = CalculateMargin();
                lp.BottomMargin = view.Context.DpToPixels(margin.Bottom);
                lp.RightMargin = view.Context.DpToPixels(margin.Right);
            });

            view.SetOnBoardingRect(IsLightTheme);
            view.SetOnBoardingArrow(IsLightTheme);

            view.FindViewById<TextView>(Resource.Id.message).SomeNotNull().MatchSome(tv =>
            {
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                tv.TextFormatted = StringExtensions.GetFormattedHtml(StringResources.OnBoarding_LeftText);

                tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                tv.Gravity = GravityFlags.CenterHorizontal;
                tv.SetTextColor(IsLightTheme
                    ? LightColors.OnBoardingTextColor.ToAndroid()
                    : DarkColors.OnBoardingTextColor.ToAndroid());
                tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
            });
        }

        private Thickness CalculateMargin()
        {
            var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

            var bottomOffset = screenInfo.HasFullscreenSupport ? screenInfo.CurrentBottomNavigationBarHeight : 0;
            var marginBottom = BaseMarginBottom + bottomOffset - screenInfo.ContentPadding.Bottom;

            var rightOffset = screenInfo.IsNavigationBarOnLeft
                ? screenInfo.ContentPadding.Right
                : screenInfo.RightPadding - screenInfo.ContentPadding.Right;
            var marginRight = BaseMarginRight + rightOffset;
            return new Thickness(0, 0, marginRight, marginBottom);
        }
    }

    /// <summary>
    /// Top-anchored hint. Only the top margin is set; the horizontal position is left to the
    /// inflated layout.
    /// </summary>
    class SearchOnBoarding : IOnViewInflateListener
    {
        private const int BaseTopMargin = 50;

        /// <summary>
        /// Unlike ViewerSettingsOnBoarding, the status bar height is always added, whatever the
        /// fullscreen support. Example: 24 dp gives 74 dp.
        /// </summary>
        private static double CalculateTopMargin()
        {
            var statusBarHeight = IoCContainer.Instance.Resolve<IScreenInfo>().StatusBarHeightDp;
            return statusBarHeight + BaseTopMargin;
        }

        public void OnViewInflated(View view)
        {
            view.FindViewById<RelativeLayout>(Resource.Id.layout).SomeNotNull().MatchSome(layout =>
            {
                var lp = (RelativeLayout.LayoutParams)layout.LayoutParameters;
                var margin = CalculateTopMargin();
                lp.TopMargin = view.Context.DpToPixels(margin);
            });

            view.SetOnBoardingRect(AppTheme.Current.IsLight);
            view.SetOnBoardingArrow(AppTheme.Current.IsLight);

            view.FindViewById<TextView>(Resource.Id.message).SomeNotNull().MatchSome(tv =>
            {
                var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                tv.TextFormatted = StringExtensions.GetFormattedHtml(StringResources.OnBoarding_Search);

                tv.TextAlignment = global::Android.Views.TextAlignment.Center;
                tv.Gravity = GravityFlags.CenterHorizontal;
                tv.SetTextColor(AppTheme.Current.OnBoardingTextColor.ToAndroid());
                tv.SetTypeface(typefaceManager.Roboto, TypefaceStyle.Bold);
            });
        }
    }
}
