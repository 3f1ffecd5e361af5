/*
 * Contract for showing onboarding hints anchored on IViewWrapper views and for querying their
 * state. Some Show calls also take a ViewerMode. CanShowOnBoarding checks one OnBoardingKind,
 * HideCurrent and IsVisible deal with the hint on screen, and LockTouch and UnlockTouch toggle a
 * lock that IsTouchLocked reports.
 */
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Controls.OnBoarding;

public interface IOnBoardingService
{
    void ShowOnBoardingSearch(IViewWrapper onView);
    void ShowOnBoardingSwitchToAudiobook(IViewWrapper onView, ViewerMode mode);
    void ShowOnBoardingSwitchToTts(IViewWrapper onView, ViewerMode mode);
    void ShowOnBoardingViewerSettings(IViewWrapper onView, ViewerMode mode);
    /// <summary>
    /// This is the only call that takes two anchors: the book position view and the left text view.
    /// </summary>
    void ShowOnBoardingViewerBottomMenu(IViewWrapper onBookPositionView, IViewWrapper onLeftTextView, ViewerMode mode);
    void ShowOnBoardingPlayerLeftToPlay(IViewWrapper onView);
    void ShowOnBoardingShareOption(IViewWrapper onView);
    bool CanShowOnBoarding(OnBoardingKind onBoardingKind);
    void ShowOnBoardingRatePublication(IViewWrapper targetView);
    void ShowOnBoardingFilters(IViewWrapper onView);
    void ShowOnBoardingOpenInCatalogue(IViewWrapper onView);
    void HideCurrent();
    bool IsVisible();
    void LockTouch();
    void UnlockTouch();
    bool IsTouchLocked();
}
