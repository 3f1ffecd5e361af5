/*
 * Hosts the audio player as a dialog-style activity that embeds the player page as a fragment.
 * OnCreate sends the app through SplashActivity when Forms or the IoC container is not ready;
 * otherwise it styles the window, resolves a single view model and decodes navigation parameters
 * from the intent. It then initializes the view model, shows the page fragment and calls
 * OnNavigatedTo, in that order, and subscribes to events that switch to the ebook viewer.
 * Lifecycle callbacks are forwarded to the view model, back presses go first to player navigation
 * and then to onboarding, and OnDestroy releases the view model, the fragment, the subscriptions
 * and the view binding.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Dialogs;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.UI;
using Ralmetra.Events.Player;
using Ralmetra.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Player;
using Ralmetra.Theme;
using Optional;
using Prism.Navigation;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Fragment = AndroidX.Fragment.App.Fragment;
using Platform = Xamarin.Essentials.Platform;

namespace Ralmetra.Droid.Player
{
    [Activity(Name = "ralmetra.activities.PlayerActivity",
        ConfigurationChanges = ConfigChanges.Orientation
            | ConfigChanges.KeyboardHidden
            | ConfigChanges.ScreenSize,
        Theme = "@style/PlayerTheme",
        ParentActivity = typeof(MainActivity))]
    public class PlayerActivity : DialogActivity
    {
        /// <summary>
        /// Keys under which the framework keeps fragment and saved-state-registry data in the
        /// instance-state bundle.
        /// </summary>
        private const string SupportFragmentsTag = "android:support:fragments";
        private const string FragmentsTag = "android:fragments";
        private const string SavedComponentsKey = "androidx.lifecycle.BundlableSavedStateRegistry.key";
        /// <summary>
        /// Fixed integers passed where a layout, a container view and transition animations are
        /// expected.
        /// </summary>
        private const int PlayerLayout = 2131427444;
        private const int PlayerContentId = 2131231295;
        private const int BottomEnterAnimation = 2130771996;
        private const int BottomExitAnimation = 2130772019;
        private const int DefaultEnterAnimation = 2130772007;
        private const int DefaultExitAnimation = 2130772008;
        /// <summary>
        /// Name of the string extra that carries encoded navigation parameters. It is read on
        /// creation and again in OnNewIntent.
        /// </summary>
        public const string NavParameters = "navigation_parameters";
        /// <summary>
        /// Holds the viewer-switch event subscriptions and is cleared in OnDestroy.
        /// </summary>
        private readonly CompositeDisposable _localSubscriptions = new CompositeDisposable();
        /// <summary>
        /// Remains None until the first OnCreate that passes the initialization check, and
        /// OnDestroy resets it to None.
        /// </summary>
        private Option<IPlayerViewModel> _viewModel = Option.None<IPlayerViewModel>();
        private PlayerView _view;
        private Option<Fragment> _contentFragment;
        /// <summary>
        /// Refreshed from the navigation parameters on creation and on each new intent, and
        /// published on every resume.
        /// </summary>
        private Option<Guid> _publicationId = Option.None<Guid>();

        private static bool IsInitialized => Forms.IsInitialized;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.Benchmark(nameof(PlayerActivity) + " " + nameof(OnCreate), () =>
            {
                // This must run before base.OnCreate, which would otherwise restore saved
                // fragments from the bundle before the player's own fragment is created.
                PreventFragmentsRecreation(savedInstanceState);

                base.OnCreate(savedInstanceState);
                Platform.Init(this, savedInstanceState); // essentials dependency initialization
                this.LogDebug("OnCreate Essentials initialized");

                var isNotInitialized = !IsInitialized;
                // SomeNotNull has no value when IoCContainer.Instance is null.
                var hasNoFormsContainer = !IoCContainer.Instance.SomeNotNull().HasValue;
                if (isNotInitialized || hasNoFormsContainer)
                {
                    // Launch SplashActivity only in case of full process restart
                    this.LogDebug($"{nameof(OnCreate)} init required Forms={isNotInitialized} container={hasNoFormsContainer}");
                    // The splash activity receives the original intent. Finish runs before the
                    // early return, so no layout or subscriptions are set up for this instance.
                    SplashActivity.Initialize(this, Intent);
                    Finish();
                    return;
                }

                UpdateWindowStyle(Window);

                // The portrait lock on phones is applied again in OnResume.
                if (Device.Idiom == TargetIdiom.Phone)
                    RequestedOrientation = ScreenOrientation.Portrait;

                SetContentView(PlayerLayout);

                UpdatePendingTransition(Intent);

                FullScreenService.Refresh();

                // The view model is resolved only when none is held yet, so a second pass through
                // here reuses the existing one.
                _viewModel.Match(_ => this.LogDebug("OnCreate viewmodel is already set"), () =>
                {
                    var vm = IoCContainer.Instance.Resolve<IPlayerViewModel>();
                    _viewModel = vm.Some();
                    _view = new PlayerView(vm);
                    var navParams = CreateNavigationParameters(Intent);
                    _publicationId = PublicationId(navParams);
                    // Initialize receives the parameters before the fragment is shown, and
                    // OnNavigatedTo follows only after the fragment transaction has been
                    // committed.
                    vm.Initialize(navParams);
                    _contentFragment = ShowContentFragment(this, _view).Some();
                    vm.OnNavigatedTo(navParams);
                    this.LogDebug("OnCreate viewmodel initialized");
                });

                // Both viewer requests are delivered through ObserveOnUI before navigation starts,
                // and the subscriptions are owned by _localSubscriptions.
                EventsHub.EventsStream<PlayerViewEvents.SwitchToViewerRequest>()
                    .ObserveOnUI()
                    .Subscribe(ev => SwitchToViewer(ev.EbookId))
                    .DisposeWith(_localSubscriptions);

                EventsHub.EventsStream<PlayerViewEvents.OpenEbookFromAudioInViewer>()
                    .ObserveOnUI()
                    .Subscribe(ev => OpenEbookFromAudioInViewer(ev.AudiobookId))
                    .DisposeWith(_localSubscriptions);
            });
        }

        private static NavigationParameters CreateNavigationParameters(Intent intent)
        {
            // Throws InvalidOperationException when the intent itself is null.
            var encodedNavigationParams = intent
                .SomeNotNull()
                .Map(x => x.GetStringExtra(NavParameters))
                .ValueOrThrow(() => new InvalidOperationException($"Cannot get {nameof(NavParameters)} from intent"));

            return new NavigationParameters(encodedNavigationParams);
        }

        /// <summary>
        /// The publication the player was opened for (none for a sample): each resume publishes
        /// it, so a book that ended while the player was away gets its rating asked for
        /// (PlayerResumeHandler).
        /// </summary>
        private static Option<Guid> PublicationId(NavigationParameters parameters) =>
            parameters.TryGetValue<string>(PlayerViewModel.AudiobookIdParameter, out var id) && Guid.TryParse(id, out var publicationId)
                ? publicationId.Some()
                : Option.None<Guid>();

        private void PreventFragmentsRecreation(Bundle savedInstanceState)
        {
            // A null bundle, which a fresh start passes, leaves nothing to strip.
            savedInstanceState.SomeNotNull().MatchSome(bundle =>
            {
                bundle.Remove(SupportFragmentsTag);
                bundle.Remove(FragmentsTag);
                bundle.Remove(SavedComponentsKey);
                this.LogDebug($"{nameof(PreventFragmentsRecreation)} removed fragment entries from saved instance state");
            });
        }

        private void UpdateWindowStyle(Window window)
        {
            window.SomeNotNull().Match(w =>
            {
                var isLight = AppTheme.Current.IsLight;
                this.LogDebug($"{nameof(UpdateWindowStyle)} {nameof(isLight)}={isLight}");
                // The dark branch clears TranslucentStatus before applying the dark style, while
                // the light branch leaves the window flags unchanged.
                if (isLight)
                {
                    w.SetLightStyle();
                }
                else
                {
                    w.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    w.SetDarkStyle();
                }
            }, () => this.LogDebug($"{nameof(UpdateWindowStyle)} window is not set"));
        }

        private void UpdatePendingTransition(Intent intent)
        {
            // The bottom-entry animation is the default, both when the extra is absent and when
            // there is no intent.
            var withEnterFromBottomAnimation = intent.SomeNotNull()
                .Map(x => x.GetBooleanExtra("WithEnterFromBottomAnimation", true))
                .ValueOr(true);
            this.LogDebug($"{nameof(UpdatePendingTransition)} {nameof(withEnterFromBottomAnimation)}={withEnterFromBottomAnimation}");
            if (withEnterFromBottomAnimation)
            {
                OverridePendingTransition(BottomEnterAnimation, BottomExitAnimation);
            }
            else
            {
                OverridePendingTransition(DefaultEnterAnimation, DefaultExitAnimation);
            }
        }

        private static Fragment ShowContentFragment(FragmentActivity activity, Microsoft.Maui.Controls.ContentPage view)
        {
            // Throws when the page yields no fragment. Otherwise the fragment replaces whatever
            // occupies the content container, and it is returned so that OnDestroy can dispose it.
            var fragment = view.CreateThemedFragment(activity);
            var maybeFragment = fragment.SomeNotNull();
            maybeFragment.Match(
                contentFragment => activity.SupportFragmentManager
                    .BeginTransaction()
                    .Replace(PlayerContentId, contentFragment)
                    .Commit(),
                () => throw new InvalidOperationException("Content fragment was not created")
            );
            return fragment;
        }

        private void SwitchToViewer(Guid ebookId)
        {
            var nativeNavigationService = IoCContainer.Instance.Resolve<IDroidNativeNavigationService>();
            // The third argument is false here and true in OpenEbookFromAudioInViewer; the two
            // methods otherwise differ only in which id they pass.
            nativeNavigationService.SwitchToViewer(this, ebookId, false);
        }

        private void OpenEbookFromAudioInViewer(Guid audiobookId)
        {
            var nativeNavigationService = IoCContainer.Instance.Resolve<IDroidNativeNavigationService>();
            nativeNavigationService.SwitchToViewer(this, audiobookId, true);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            try
            {
                this.LogDebug("OnConfigurationChanged started");
                base.OnConfigurationChanged(newConfig);

                // Nothing is published while the activity is finishing.
                if (IsFinishing)
                {
                    return;
                }

                if (IsInitialized)
                {
                    // Orientation changes are published only when Forms is initialized. Otherwise
                    // a FormsNotInitializedException is reported with the orientation, and no
                    // exception is thrown.
                    newConfig.PublishIfOrientationChanged();
                }
                else
                {
                    this.LogReport(new FormsNotInitializedException(), $"Orientation: {newConfig.Orientation}");
                }

                this.LogDebug("OnConfigurationChanged finished");
            }
            catch (Exception e)
            {
                // The exception is reported and then rethrown, so it still reaches the caller.
                this.LogReport(e, $"Exception in {nameof(OnConfigurationChanged)}. Configuration: {newConfig}");
                throw;
            }
        }

        protected override void OnDestroy()
        {
            this.LogDebug("OnDestroy start");

            base.OnDestroy();

            // Destroy can run here even when OnPause already called it while the activity was
            // finishing.
            _viewModel.MatchSome(vm => vm.Destroy());
            _viewModel = Option.None<IPlayerViewModel>();
            _contentFragment.MatchSome(fragment => fragment.Dispose());
            _contentFragment = Option.None<Fragment>();

            _localSubscriptions.Clear();

            // Clearing BindingContext detaches the page from the view model before the view
            // reference is dropped.
            if (_view != null)
            {
                _view.BindingContext = null;
                _view = null;
            }

            this.LogDebug("OnDestroy finish");
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (Device.Idiom == TargetIdiom.Phone)
                RequestedOrientation = ScreenOrientation.Portrait;

            _viewModel.MatchSome(vm => vm.OnResume());
            // PlayerResume is published only when a publication id was parsed, so sample playback
            // publishes nothing.
            _publicationId.MatchSome(PlayerViewEvents.PlayerResume.Publish);
        }

        protected override void OnPause()
        {
            this.LogDebug("OnPause start");

            _viewModel.MatchSome(vm =>
            {
                // Every pause passes false to OnSleep, and a pause while finishing also destroys
                // the view model.
                vm.OnSleep(false);
                if (IsFinishing)
                {
                    vm.Destroy();
                }
            });

            base.OnPause();

            this.LogDebug("OnPause end");
        }

        public override void CloseViewWithoutSync()
        {
            _viewModel.MatchSome(viewModel => viewModel.CloseViewWithoutSync());
        }

        public void TryNavigateBackToViewer()
        {
            _viewModel.MatchSome(vm => vm.NavigateToEbook(true));
        }

        public override void OnBackPressed()
        {
            // While the settings panel is open, back closes it and the player stays.
            var playerNavigation = IoCContainer.Instance.Resolve<IPlayerNavigationService>();
            // Any in-player navigation, such as an open settings panel, takes the back press
            // first.
            if (playerNavigation.CanGoBack)
            {
                _ = playerNavigation.NavigateBack();
                return;
            }

            bool IsOnBoardingHandled()
            {
                // With no view or no onboarding service the result is true, so back navigation
                // goes ahead. When a service exists, its TryDisableHandlingEvent result decides,
                // and the service is disposed only when that result is true.
                var shouldHandleBackPress = _view
                    .SomeNotNull()
                    .FlatMap(v => v.PlayerOnBoardingService)
                    .Map(service =>
                    {
                        // onboarding handled OnBackPressed event
                        var isBackPressingHandled = service.TryDisableHandlingEvent();
                        if (isBackPressingHandled)
                        {
                            service.Dispose();
                        }
                        return isBackPressingHandled;
                    })
                    .ValueOr(true);
                return shouldHandleBackPress;
            }

            var canGoBack = IsOnBoardingHandled();
            // A false result from onboarding consumes the back press, so the view model's back
            // command does not run.
            if (!canGoBack)
            {
                return;
            }

            this.LogDebug("OnBackPressed");
            _viewModel.MatchSome(viewModel => viewModel.NavigateBackCommand.Execute(null));
        }

        public override void Finish()
        {
            this.LogDebug("Finish");
            // FindFragmentById returns null when no fragment was attached, as after the early
            // Finish in OnCreate. In that case only base.Finish runs.
            var contentFragment = SupportFragmentManager.FindFragmentById(PlayerContentId);
            if (contentFragment != null)
            {
                SupportFragmentManager
                    .BeginTransaction()
                    .Remove(contentFragment)
                    .Commit();
                contentFragment.Dispose();
            }
            base.Finish();
        }

        protected override void OnNewIntent(Intent intent)
        {
            this.LogDebug($"{nameof(OnNewIntent)}");
            base.OnNewIntent(intent);
            // A new intent is ignored when no view model exists. Otherwise only Initialize is
            // called again, without OnNavigatedTo, and the intent is read without a null check.
            _viewModel.MatchSome(vm =>
            {
                var rawNavigationParameters = intent.GetStringExtra(NavParameters);
                var navigationParameters = new NavigationParameters(rawNavigationParameters);
                _publicationId = PublicationId(navigationParameters);
                vm.Initialize(navigationParameters);
            });
        }
    }
}
