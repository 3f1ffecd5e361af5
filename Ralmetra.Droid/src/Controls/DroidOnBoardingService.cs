/*
 * Shows one-time Android onboarding overlays (showcase views) that spotlight a given Forms view,
 * and records whether each kind was already shown in shared preferences. The public Show methods
 * check their argument, resolve the wrapper to a view, hide any showcase on screen, then build one
 * through CreateBaseBuilder plus a kind-specific layout and show it. The single instance, created
 * on first use of Instance, listens for orientation changes, theme changes and push events on the
 * UI thread. Theme changes recolour the showcase on screen through RefreshShowCaseView, unless the
 * viewer activity is open and its settings turn off the app theme. Each ShowOnce key is also read
 * back by WasOnBoardingShown.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.Content;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Controls.OnBoardingListeners;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Showcase;
using Ralmetra.Droid.Showcase.Interfaces;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using static Ralmetra.Mobile.Common.Events.PushEvents;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Optional;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AppTheme = Ralmetra.Theme.AppTheme;
using OnBoardingContainer = Ralmetra.Droid.Showcase.ShowCaseView.Builder;
using Platform = Xamarin.Essentials.Platform;
using View = Microsoft.Maui.Controls.View;

namespace Ralmetra.Droid.Controls
{
    public class DroidOnBoardingService : IOnBoardingService
    {
        /// <summary>
        /// Built on first read of Instance; Lazy&lt;T&gt; by default lets only one thread run the
        /// factory, so the constructor's event subscriptions are made only once.
        /// </summary>
        private static readonly Lazy<IOnBoardingService> Lazy =
            new(() => new DroidOnBoardingService(IoCContainer.Instance));

        /// <summary>
        /// Name of the private shared-preferences file that WasOnBoardingShown reads the shown
        /// flags from.
        /// </summary>
        private const string PrefName = "PrefShowCaseView";

        private const string SearchBarOnBoardingKey = "SearchBarOnBoarding";

        private const string SwitchToAudiobookOnBoardingKey = "SwitchToAudiobookOnBoarding";

        private const string ViewerSettingsOnBoardingKey = "ViewerSettingsOnBoarding";

        private const string BookPositionOnBoardingKey = "BookPositionOnBoarding";

        private const string LeftTextOnBoardingKey = "LeftTextOnBoarding";

        private const string PlayerLeftToPlayOnBoardingKey = "PlayerLeftToPlayOnBoarding";

        private const string ShareOptionOnBoardingKey = "ShareOptionOnBoarding";

        /// <summary>
        /// nameof makes the stored key the constant's own identifier,
        /// "RatePublicationOnBoardingKey", so renaming this constant changes the key and previously
        /// stored flags are no longer read. The same holds for the next two keys.
        /// </summary>
        private const string RatePublicationOnBoardingKey = nameof(RatePublicationOnBoardingKey);

        private const string FiltersOnBoardingKey = nameof(FiltersOnBoardingKey);

        private const string CanBeOpenedInCatalogueOnBoardingKey = nameof(CanBeOpenedInCatalogueOnBoardingKey);

        private const string SwitchToTtsOnBoardingKey = "SwitchToTtsOnBoarding";

        private readonly IRealmFactory _realmFactory;

        public static IOnBoardingService Instance => Lazy.Value;

        /// <summary>
        /// Private so that all callers go through Instance; the subscriptions made here live as
        /// long as the service.
        /// </summary>
        private DroidOnBoardingService(IContainer container)
        {
            _realmFactory = container.Resolve<IRealmFactory>();
            // Skip(1) ignores the stream's first value, so only later orientation changes hide the
            // showcase on screen.
            container.Resolve<IAppOrientationService>().OrientationStream.Skip(1).ObserveOnUI().Subscribe(_ => OnOrientationChanged());

            EventsHub.EventsStream<OSAppTheme>().ObserveOnUI().Subscribe(_ => OnAppThemeChanged());
            // Any push event dismisses the showcase on screen, through the exception-guarded
            // HideCurrent.
            EventsHub.EventsStream<PushOccured>().ObserveOnUI().Subscribe(_ => HideCurrent());
        }

        /// <summary>
        /// True outside ViewerActivity. Inside it, the result is the stored UseAppTheme setting,
        /// read through a realm, so the viewer can keep its own colours when that setting is off.
        /// </summary>
        private bool CanUpdateTheme()
        {
            if (Platform.CurrentActivity.GetType() != typeof(ViewerActivity))
            {
                return true;
            }

            return _realmFactory.WithRealm(realm => _realmFactory.GetRealmRepository<ISettingsRepository>(realm).Reader.UseAppTheme);
        }

        private void OnAppThemeChanged()
        {
            if (!CanUpdateTheme())
            {
                return;
            }
            
            // SomeNotNull turns a null result into none, so nothing is refreshed when no showcase
            // is displayed.
            Option<ShowCaseView> currentShowCaseView = ShowCaseView.GetCurrentShowCaseView(Platform.CurrentActivity).SomeNotNull();

            currentShowCaseView.MatchSome(RefreshShowCaseView);
        }

        /// <summary>
        /// Shared builder setup for every onboarding kind: it spotlights the native view rendered
        /// for onView in the current activity, closes on touch, and passes the kind to the
        /// animation listener. Callers add the theme, layout, show-once key and, for some kinds, a
        /// root.
        /// </summary>
        private static OnBoardingContainer CreateBaseBuilder(
            View onView,
            FocusShape shape,
            bool fitSystemWindows,
            OnBoardingKind onBoardingKind)
        {
            return new OnBoardingContainer()
                .Context(Platform.CurrentActivity)
                .FocusOn(onView.GetOrCreateRenderer(Platform.CurrentActivity).View)
                .CloseOnTouch(true)
                .FocusShape(shape)
                .AnimationListener(new AnimationListener(onBoardingKind))
                .DisableFocusAnimation()
                .FitSystemWindows(fitSystemWindows);
        }

        private static ShowCaseView CreateSearchOnBoarding(View onView)
        {
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.SearchBar)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_search, new SearchOnBoarding())
                .ShowOnce(SearchBarOnBoardingKey)
                .Build();
        }

        /// <summary>
        /// isAudiobookMode is true only for the Tts and Player viewer modes; for example, any other
        /// ViewerMode gives false. It is passed to the layout's inflate listener together with the
        /// formatted hint text.
        /// </summary>
        private static ShowCaseView CreateSwitchToAudiobookOnBoarding(View onView, ViewerMode mode)
        {
            bool isAudiobookMode = (mode == ViewerMode.Tts
                                || mode == ViewerMode.Player);

            return CreateBaseBuilder(onView, FocusShape.Circle, true, OnBoardingKind.SwitchToAudiobook)
                .SetupViewerTheme(mode)
                .CustomView(Resource.Layout.showcase_switch_to_player, new SwitchToPlayerOnBoarding(isAudiobookMode, StringResources.OnBoarding_SwitchToPlayer.GetFormattedHtml()))
                .ShowOnce(SwitchToAudiobookOnBoardingKey)
                .Build();
        }

        /// <summary>
        /// Same layout and mode test as the audiobook variant; only the hint text, the kind and the
        /// show-once key differ.
        /// </summary>
        private static ShowCaseView CreateSwitchToTtsOnBoarding(View onView, ViewerMode mode)
        {
            bool isAudiobookMode = (mode == ViewerMode.Tts
                                    || mode == ViewerMode.Player);

            return CreateBaseBuilder(onView, FocusShape.Circle, true, OnBoardingKind.SwitchToTts)
                .SetupViewerTheme(mode)
                .CustomView(Resource.Layout.showcase_switch_to_player, new SwitchToPlayerOnBoarding(isAudiobookMode, StringResources.OnBoarding_SwitchToTts.GetFormattedHtml()))
                .ShowOnce(SwitchToTtsOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateViewerSettingsOnBoarding(View onView, ViewerMode mode)
        {
            return CreateBaseBuilder(onView, FocusShape.Circle, true, OnBoardingKind.ViewerSettings)
                .SetupViewerTheme(mode)
                .CustomView(Resource.Layout.showcase_viewer_settings, new ViewerSettingsOnBoarding(mode == ViewerMode.Tts || mode == ViewerMode.Player))
                .ShowOnce(ViewerSettingsOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateBookPositionOnBoarding(View onView, ViewerMode mode)
        {
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.BookPosition)
                .SetupViewerTheme(mode)
                .CustomView(Resource.Layout.showcase_book_position, new BookPositionOnBoarding(mode == ViewerMode.Tts || mode == ViewerMode.Player))
                .ShowOnce(BookPositionOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateLeftTextOnBoarding(View onView, ViewerMode mode)
        {
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.LeftText)
                .SetupViewerTheme(mode)
                .CustomView(Resource.Layout.showcase_left_text, new LeftTextOnBoarding(mode == ViewerMode.Tts || mode == ViewerMode.Player))
                .ShowOnce(LeftTextOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreatePlayerLeftToPlayOnBoarding(View onView)
        {
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.PlayerLeftToPlay)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_player_left_to_play, new PlayerLeftToPlayOnBoarding())
                .ShowOnce(PlayerLeftToPlayOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateShareOptionOnBoarding(View onView)
        {
            // The native view is fetched here as well because the layout's listener and the Root
            // call need it, besides the focus target set in CreateBaseBuilder.
            var onViewRenderer = onView.GetOrCreateRenderer(Platform.CurrentActivity).View;
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.ShareOption)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_above_option, new AboveOptionOnBoarding(onViewRenderer, StringResources.OnBoarding_ShareOption))
                .Root((ViewGroup)onViewRenderer.RootView)
                .ShowOnce(ShareOptionOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateRatePublicationOnBoarding(View onView)
        {
            var onViewRenderer = onView.GetOrCreateRenderer(Platform.CurrentActivity).View;
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.RatePublication)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_above_option, new AboveOptionOnBoarding(onViewRenderer, StringResources.OnBoarding_RatePublication))
                .Root((ViewGroup)onViewRenderer.RootView)
                .ShowOnce(RatePublicationOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateFiltersOnBoarding(View onView)
        {
            var onViewRenderer = onView.GetOrCreateRenderer(Platform.CurrentActivity).View;
            return CreateBaseBuilder(onView, FocusShape.Circle, true, OnBoardingKind.Filters)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_above_filters, new FiltersOnBoarding(onViewRenderer, StringResources.OnBoarding_Filters))
                .Root((ViewGroup)onViewRenderer.RootView)
                .ShowOnce(FiltersOnBoardingKey)
                .Build();
        }

        private static ShowCaseView CreateOpenInCatalogueOnBoarding(View onView)
        {
            var onViewRenderer = onView.GetOrCreateRenderer(Platform.CurrentActivity).View;
            return CreateBaseBuilder(onView, FocusShape.Rectangle, true, OnBoardingKind.OpenInCatalogue)
                .SetupTheme()
                .CustomView(Resource.Layout.showcase_above_option, new AboveOptionOnBoarding(onViewRenderer, StringResources.OnBoarding_OpenInCatalogue))
                .Root((ViewGroup)onViewRenderer.RootView)
                .ShowOnce(CanBeOpenedInCatalogueOnBoardingKey)
                .Build();
        }
        
        /// <summary>
        /// Throws ArgumentNullException for a null wrapper and ArgumentException when the wrapper
        /// yields no view. Otherwise it hides the current showcase before showing the new one.
        /// Every single-view Show method below follows this same pattern.
        /// </summary>
        public void ShowOnBoardingSearch(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    // Hiding first keeps a new showcase from being stacked over one already on
                    // screen.
                    HideCurrent();
                    CreateSearchOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingSwitchToAudiobook(IViewWrapper onView, ViewerMode mode)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateSwitchToAudiobookOnBoarding(v, mode).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingSwitchToTts(IViewWrapper onView, ViewerMode mode)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateSwitchToTtsOnBoarding(v, mode).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingViewerSettings(IViewWrapper onView, ViewerMode mode)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateViewerSettingsOnBoarding(v, mode).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        /// <summary>
        /// Shows two showcases through a queue: book position first, then left text, in the order
        /// they are added to the list. Both wrappers must be non-null; if the merged option is
        /// none, the method throws ArgumentException.
        /// </summary>
        public void ShowOnBoardingViewerBottomMenu(IViewWrapper onBookPositionView, IViewWrapper onLeftTextView, ViewerMode mode)
        {
            if (onBookPositionView == null)
            {
                throw new ArgumentNullException(nameof(onBookPositionView));
            }

            if (onLeftTextView == null)
            {
                throw new ArgumentNullException(nameof(onLeftTextView));
            }

            Option<(View onBookPositionView, View onLeftTextView)> views = 
                onBookPositionView.ToView().Merge(onLeftTextView.ToView()); 

            views.Match(
                some: view =>
                {
                    (View onBookPositionViewView, View onLeftTextViewView) = view;

                    HideCurrent();

                    // Both showcases are built before the queue is shown.
                    var bookPositionShowCaseView = CreateBookPositionOnBoarding(onBookPositionViewView, mode);
                    var leftTextShowCaseView = CreateLeftTextOnBoarding(onLeftTextViewView, mode);

                    // The queue's callback receives a ShowCaseView and applies the same
                    // CanUpdateTheme gate and theme refresh used by OnAppThemeChanged.
                    var showCaseQueue = new ShowCaseQueue(showCaseView =>
                        {
                            if (!CanUpdateTheme())
                            {
                                return;
                            }

                            RefreshShowCaseView(showCaseView);
                        })
                        .AddRange(new List<ShowCaseView>
                    {
                        bookPositionShowCaseView,
                        leftTextShowCaseView
                    });

                    showCaseQueue.Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingPlayerLeftToPlay(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreatePlayerLeftToPlayOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingShareOption(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateShareOptionOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingRatePublication(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateRatePublicationOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingFilters(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateFiltersOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        public void ShowOnBoardingOpenInCatalogue(IViewWrapper onView)
        {
            if (onView == null)
            {
                throw new ArgumentNullException(nameof(onView));
            }

            Option<View> view = onView.ToView();

            view.Match(
                some: v =>
                {
                    HideCurrent();
                    CreateOpenInCatalogueOnBoarding(v).Show();
                },
                none: () => throw new ArgumentException("missing view for onboarding"));
        }

        /// <summary>
        /// True when the preference flag for the kind is absent or false; an unhandled kind throws,
        /// as described at WasOnBoardingShown.
        /// </summary>
        public bool CanShowOnBoarding(OnBoardingKind onBoardingKind)
        {
            return !WasOnBoardingShown(onBoardingKind);
        }

        /// <summary>
        /// Swallows and logs any exception, so callers such as the push-event handler and the Show
        /// methods are not interrupted by a failed hide.
        /// </summary>
        public void HideCurrent()
        {
            try
            {
                ShowCaseView.HideCurrent(Platform.CurrentActivity);
            }
            catch (Exception ex)
            {
                this.LogWarning(nameof(HideCurrent), ex);
            }
        }
 
        public bool IsVisible()
        {
            return ShowCaseView.IsVisible(Platform.CurrentActivity);
        }

        /// <summary>
        /// Unlike HideCurrent, this calls ShowCaseView.HideCurrent without a try/catch, so an
        /// exception from it reaches the orientation subscription.
        /// </summary>
        private static void OnOrientationChanged()
        {
            ShowCaseView.HideCurrent(Platform.CurrentActivity);
        }

        /// <summary>
        /// Reads the flag from the activity's private PrefName preferences; a missing key reads as
        /// false (not shown). Each OnBoardingKind needs its own arm here that uses the same key its
        /// builder passes to ShowOnce. A kind without an arm throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool WasOnBoardingShown(OnBoardingKind onBoardingKind)
        {
            ISharedPreferences preferences =
                Platform.CurrentActivity.GetSharedPreferences(PrefName, FileCreationMode.Private);

            return onBoardingKind switch
            {
                OnBoardingKind.SearchBar => preferences.GetBoolean(SearchBarOnBoardingKey, false),
                OnBoardingKind.SwitchToAudiobook => preferences.GetBoolean(SwitchToAudiobookOnBoardingKey, false),
                OnBoardingKind.BookPosition => preferences.GetBoolean(BookPositionOnBoardingKey, false),
                OnBoardingKind.LeftText => preferences.GetBoolean(LeftTextOnBoardingKey, false),
                OnBoardingKind.ViewerSettings => preferences.GetBoolean(ViewerSettingsOnBoardingKey, false),
                OnBoardingKind.PlayerLeftToPlay => preferences.GetBoolean(PlayerLeftToPlayOnBoardingKey, false),
                OnBoardingKind.ShareOption => preferences.GetBoolean(ShareOptionOnBoardingKey, false),
                OnBoardingKind.RatePublication => preferences.GetBoolean(RatePublicationOnBoardingKey, false),
                OnBoardingKind.Filters => preferences.GetBoolean(FiltersOnBoardingKey, false),
                OnBoardingKind.OpenInCatalogue => preferences.GetBoolean(CanBeOpenedInCatalogueOnBoardingKey, false),
                OnBoardingKind.SwitchToTts => preferences.GetBoolean(SwitchToTtsOnBoardingKey, false),
                _ => throw new ArgumentOutOfRangeException(nameof(onBoardingKind))
            };
        }

        /// <summary>
        /// Makes the current activity's window ignore touches by setting NotTouchable with the same
        /// flag as mask, so other window flags are unchanged. Nothing happens if the activity has
        /// no window.
        /// </summary>
        public void LockTouch()
        {
            this.LogDebug(nameof(LockTouch));
            Option<Window> window = Platform.CurrentActivity.Window.SomeNotNull();
            // Stays set until UnlockTouch clears it.
            window.MatchSome(window => window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable));
        }

        /// <summary>
        /// Clears only NotTouchable; if the activity has no window, nothing happens.
        /// </summary>
        public void UnlockTouch()
        {
            this.LogDebug(nameof(UnlockTouch));
            Option<Window> window = Platform.CurrentActivity.Window.SomeNotNull();
            window.MatchSome(window => window.ClearFlags(WindowManagerFlags.NotTouchable));
        }

        public bool IsTouchLocked()
        {
            Option<Window> window = Platform.CurrentActivity.Window.SomeNotNull();
            // Masks the window flags with NotTouchable; for example, flags holding NotTouchable
            // plus others give a non-zero result and so true. With no window the result is false.
            return window.Map(window => (window.Attributes.Flags & WindowManagerFlags.NotTouchable) != 0).ValueOr(false);
        }

        /// <summary>
        /// Applies the current app theme to a showcase already built: background colour first, then
        /// the light or dark state for viewer layouts, then RefreshCustomView so the custom view is
        /// redrawn with both.
        /// </summary>
        private static void RefreshShowCaseView(ShowCaseView showCaseView)
        {
            showCaseView.UpdateBackgroundColor(AppTheme.Current.OnBoardingBackgroundColor.ToAndroid());

            // Only listeners that are ViewerOnBoarding receive the light-theme flag; other layouts
            // get just the background colour.
            if (showCaseView.InflateListener is ViewerOnBoarding viewerOnBoarding)
            {
                viewerOnBoarding.SetIsLightTheme(AppTheme.Current.IsLight);
            }

            showCaseView.RefreshCustomView();
        }
    }
}
