/*
 * Sets up an inflated onboarding overlay for the switch-to-player control. The overlay layout is
 * placed with top and right margins that allow for the status bar and side padding. The themed
 * rectangle and arrow are applied, and the given formatted text is shown centred, in bold Roboto
 * and in the theme's colour. Each view lookup is wrapped in an option, so a missing view is
 * skipped rather than throwing. The theme flag comes from the base class.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Showcase.Interfaces;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using RelativeLayout = Android.Widget.RelativeLayout;
using TextAlignment = Android.Views.TextAlignment;

namespace Ralmetra.Droid.Controls.OnBoardingListeners
{
    internal sealed class SwitchToPlayerOnBoarding : ViewerOnBoarding, IOnViewInflateListener
    {
        /// <summary>
        /// Base margins in dp; OnViewInflated converts them to pixels with DpToPixels.
        /// </summary>
        private const int BaseMarginTop = 50;
        private const int BaseMarginRight = 67;
        private readonly ISpanned _onboardingText;

        public SwitchToPlayerOnBoarding(bool isLightTheme, ISpanned onboardingText) : base(isLightTheme)
        {
            _onboardingText = onboardingText ?? throw new ArgumentNullException(nameof(onboardingText));
        }

        public void OnViewInflated(AView view)
        {
            view.FindViewById<RelativeLayout>(Resource.Id.switchToPlayerOnBoardingLayout).SomeNotNull()
                .MatchSome(layout =>
                {
                    // The cast only succeeds when the layout's parameters are RelativeLayout ones.
                    // The margins are written into that existing parameters object.
                    var layoutParams = (RelativeLayout.LayoutParams) layout.LayoutParameters;
                    var margin = CalculateMargin();
                    layoutParams.TopMargin = view.Context.DpToPixels(margin.Top);
                    layoutParams.RightMargin = view.Context.DpToPixels(margin.Right);
                });
            view.SetOnBoardingRect(IsLightTheme);
            view.SetOnBoardingArrow(IsLightTheme);

            view.FindViewById<TextView>(Resource.Id.switchToPlayerOnBoardingText).SomeNotNull()
                .MatchSome(tv =>
                {
                    // Resolved on every inflation rather than stored, so the container must be
                    // ready by this point.
                    var typefaceManager = IoCContainer.Instance.Resolve<IDroidTypefaceManager>();
                    tv.TextFormatted = _onboardingText;
                    tv.TextAlignment = TextAlignment.Center;
                    tv.Gravity = GravityFlags.CenterHorizontal;
                    tv.SetTextColor(IsLightTheme ? LightColors.OnBoardingTextColor.ToAndroid() : DarkColors.OnBoardingTextColor.ToAndroid());
                    tv.SetTypeface(typefaceManager.Roboto, global::Android.Graphics.TypefaceStyle.Bold);
                });
        }

        private Thickness CalculateMargin()
        {
            var screenInfo = IoCContainer.Instance.Resolve<IScreenInfo>();

            // In fullscreen the status bar height is added: with a height of 24 dp, the top margin
            // is 50 + 24 = 74 dp; otherwise it stays at 50 dp.
            var marginTop = screenInfo.HasFullscreenSupport ? BaseMarginTop + screenInfo.StatusBarHeightDp : BaseMarginTop;
            // When the bar is on the left, the width is ContentPadding.Right. Otherwise it is
            // RightPadding minus ContentPadding.Right; for example, 48 − 0 = 48 gives a right
            // margin of 67 + 48 = 115 dp.
            double navigationBarWidth = screenInfo.IsNavigationBarOnLeft ? screenInfo.ContentPadding.Right : (screenInfo.RightPadding - screenInfo.ContentPadding.Right);
            var marginRight = BaseMarginRight + navigationBarWidth;

            // Thickness takes left, top, right, bottom; only top and right are read by
            // OnViewInflated.
            return new Thickness(0, marginTop, marginRight, 0);
        }
    }
}
