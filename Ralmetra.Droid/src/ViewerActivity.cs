/*
 * Hosts the book viewer screen on Android. OnCreate checks that Forms is initialized, handing off
 * to SplashActivity otherwise, then builds a ViewerView and its fragment, sets the background from
 * the reader mode setting and wires subscriptions. The view model is created lazily: OnResume
 * pushes to a throttled init stream when no view model is held, so InitViewModel binds the view,
 * commits the fragment and initializes the view model from the intent. Key presses, menu toggles
 * and system bar requests travel through Rx subjects that are sampled or throttled before reaching
 * the view model or the window flags. OnPause cancels the per-resume subscriptions and sets
 * _isPaused, which InitViewModel checks.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using Ralmetra.Constants;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Dialogs;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.UI;
using Ralmetra.Events.Viewer;
using Ralmetra.Exceptions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.ViewModels;
using Ralmetra.Viewer;
using Prism.Navigation;
using Xamarin.Forms;
using Optional;
using Keycode = Android.Views.Keycode;
using Color = System.Drawing.Color;
using Fragment = AndroidX.Fragment.App.Fragment;
using SystemUiFlags = Android.Views.SystemUiFlags;
using StatusBarVisibility = Android.Views.StatusBarVisibility;
using static Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions;
using System.Diagnostics;
using Xamarin.Essentials;
using Ralmetra.Mobile.Db.Settings;

namespace Ralmetra.Droid
{
    /// <summary>
    /// Listing these configuration changes means Android does not recreate the activity for
    /// rotation, UI mode or screen size changes; OnConfigurationChanged is called instead.
    /// </summary>
    [Activity(Name = "ralmetra.activities.ViewerActivity",
        Theme = "@style/ViewerTheme",
        ParentActivity = typeof(MainActivity),
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenSize)]
    public class ViewerActivity : DialogActivity
    {
        /// <summary>
        /// Sample emits the latest value once per 500 ms window if any arrived, so at most one page
        /// turn per window; with several volume presses in a window only the last direction is
        /// used.
        /// </summary>
        private static readonly TimeSpan PageChangeSample = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan MenuToggleSample = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Throttle fires 200 ms after the last request, so several init requests in quick
        /// succession run InitViewModel once.
        /// </summary>
        private static readonly TimeSpan InitViewModelThrottle = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Carries the wanted menu-visible flag; OnCreate subscribes with a 100 ms throttle, so a
        /// burst of requests ends in one HandleUpdateUiRequest call with the last value.
        /// </summary>
        private readonly Subject<bool> _updateSystemUiStream = new Subject<bool>();
        /// <summary>
        /// Assigning a new subscription to a SerialDisposable disposes the previous one, so Resume
        /// can run on every resume without stacking subscriptions; OnPause assigns Disposable.Empty
        /// to cancel.
        /// </summary>
        private readonly SerialDisposable _viewerStatusBarVisibleSubscription = new SerialDisposable();

        /// <summary>
        /// Volume key page requests: -1 for previous page, 1 for next page.
        /// </summary>
        private readonly Subject<int> _requestPageChangeSubject = new Subject<int>();
        private readonly SerialDisposable _requestPageChangeSubscription = new SerialDisposable();

        private readonly Subject<Unit> _menuToggleSubject = new Subject<Unit>();
        private readonly SerialDisposable _menuToggleSubscription = new SerialDisposable();

        /// <summary>
        /// Pushed from OnResume while no view model is held; consumed through _initSubscription.
        /// </summary>
        private readonly Subject<Unit> _initViewModelSubject = new Subject<Unit>();
        private readonly SerialDisposable _initSubscription = new SerialDisposable();

        /// <summary>
        /// Resolved from the container on first access of Value and reused afterwards.
        /// </summary>
        private readonly Lazy<IViewerNavigationService> _viewerNavigationService = new Lazy<IViewerNavigationService>(() =>
            IoCContainer.Instance.Resolve<IViewerNavigationService>());
        /// <summary>
        /// Subscriptions that live as long as this activity instance; cleared in OnDestroy.
        /// </summary>
        private readonly CompositeDisposable _localSubscriptions = new CompositeDisposable();

        /// <summary>
        /// Intent extra whose string value is parsed into NavigationParameters in InitViewModel.
        /// </summary>
        public const string ExtraNavigationParameters = "navigation_parameters";

        private bool _isPaused;
        /// <summary>
        /// Starts true and is cleared by the first SystemUiVisibilityChange event, which is
        /// ignored; it is never set back, so only that one event is skipped per instance.
        /// </summary>
        private bool _swallowSystemUiEvent = true;

        /// <summary>
        /// Set in OnCreate and reset to None in OnDestroy, so later calls through MatchSome do
        /// nothing.
        /// </summary>
        private Optional.Option<ViewerView> _viewerView;
        private Optional.Option<Fragment> _viewerPageFragment;

        /// <summary>
        /// Returns None while Forms is not initialized without forcing the lazy resolution;
        /// otherwise resolves the service, giving None if it is null.
        /// </summary>
        private Optional.Option<IViewerNavigationService> ViewerNavigationService
        {
            get
            {
                if (!IsInitialized)
                {
                    return Option.None<IViewerNavigationService>();
                }

                return _viewerNavigationService.Value.SomeNotNull();
            }
        }

        private bool IsInitialized => global::Xamarin.Forms.Forms.IsInitialized;

        private FrameLayout LayoutContent => FindViewById<FrameLayout>(Resource.Id.layout_content);

        /// <summary>
        /// Runs on the UI thread from the throttled init stream. If paused at the second check, the
        /// view is already bound but no fragment is committed and ViewModel stays None, so the next
        /// OnResume requests initialization again.
        /// </summary>
        private void InitViewModel()
        {
            if (_isPaused)
            {
                this.LogDebug("InitViewModel Activity is paused stopping initialization");
                return;
            }

            var stopwatch = Stopwatch.StartNew();

            ViewerNavigationService.MatchSome(navService => navService.OnCreateViewer());

            this.LogDebug($"InitViewModel resolving viewmodel after {stopwatch.ElapsedMilliseconds} ms");
            // A view model is resolved from the container on each call.
            var viewModel = IoCContainer.Instance.Resolve<IViewerViewModel>();

            // Goes through the throttled stream, so the bars update about 100 ms later, not right
            // here.
            UpdateSystemUi(viewModel.MustShowStatusBar);

            this.LogDebug($"InitViewModel setting view binding context after {stopwatch.ElapsedMilliseconds} ms");
            _viewerView.MatchSome(view => view.BindingContext = viewModel);

            if (_isPaused)
            {
                this.LogDebug("InitViewModel Activity is paused stopping initialization");
                this.LogDebug($"InitViewModel finished in {stopwatch.ElapsedMilliseconds} ms");
                return;
            }

            this.LogDebug($"InitViewModel starting fragment transaction after {stopwatch.ElapsedMilliseconds} ms");
            // Replace swaps whatever is in the page container for the viewer fragment; Commit
            // schedules the transaction rather than running it immediately.
            _viewerPageFragment.MatchSome(fragment => SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.page_fragment_container, fragment)
                .Commit());

            var navigationParameters = Intent.GetStringExtra(ExtraNavigationParameters);
            var navParamsObj = new NavigationParameters(navigationParameters);
            viewModel.Initialize(navParamsObj);

            this.LogDebug($"InitViewModel resolved viewmodel after {stopwatch.ElapsedMilliseconds} ms");
            // Assigning through the property also attaches ViewModelPropertyChanged.
            ViewModel = viewModel.SomeNotNull();
            
            this.LogDebug($"InitViewModel assigned viewmodel after {stopwatch.ElapsedMilliseconds} ms");
            viewModel.OnNavigatedTo(navParamsObj);
            // OnResume found no view model and skipped Resume, so the resume steps for the new
            // view model happen here.
            Resume(viewModel);

            stopwatch.Stop();
            this.LogDebug($"InitViewModel finished in {stopwatch.ElapsedMilliseconds} ms");
        }

        private Optional.Option<IViewerViewModel> _viewModel;
        /// <summary>
        /// The setter detaches the handler from the old view model before attaching it to the new
        /// one, so each view model has at most one handler from here; assigning None just detaches.
        /// </summary>
        private Optional.Option<IViewerViewModel> ViewModel
        {
            get=>_viewModel;
            set 
            {
                _viewModel.MatchSome(vm =>
                {
                    vm.PropertyChanged -= ViewModelPropertyChanged;
                });
                _viewModel = value;
                _viewModel.MatchSome(vm =>
                {
                    vm.PropertyChanged += ViewModelPropertyChanged;
                });
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.LogDebug("OnCreate started");
            var stopwatch = Stopwatch.StartNew();
            base.OnCreate(savedInstanceState);
            Platform.Init(this, savedInstanceState);

            // Without Forms nothing else can be resolved, so the intent is handed to
            // SplashActivity and this instance finishes before any view or subscription is set up.
            if (!IsInitialized)
            {
                SplashActivity.Initialize(this, Intent);
                Finish();
                return;
            }

            DroidGalvorioUtils.Instance.SetFullScreenWindowLayoutInDisplayCutout(Window);

            this.LogDebug($"OnCreate SetContentView after {stopwatch.ElapsedMilliseconds} ms");
            SetContentView(Resource.Layout.viewer_root);

            // A missing intent or extra both default to true, the slide-in-from-bottom animation.
            var withEnterFromBottomAnimation = Intent
                .SomeNotNull()
                .Map(intent => intent.GetBooleanExtra(nameof(DroidConsts.WithEnterFromBottomAnimation), true))
                .ValueOr(true);

            if (withEnterFromBottomAnimation)
            {
                OverridePendingTransition(Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_fade_out);
            }
            else
            {
                OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            }

            // Throws ArgumentOutOfRangeException for a mode outside White, Black and Sepia, which
            // aborts OnCreate.
            ThemeContent();
            this.LogDebug($"OnCreate savedInstanceState available={savedInstanceState.SomeNotNull().HasValue} " +
                                 $" after {stopwatch.ElapsedMilliseconds} ms");

            FullScreenService.Refresh();

            // The view and fragment exist from here on, but the view gets its binding context and
            // the fragment is committed only in InitViewModel.
            this.Benchmark("OnCreate creating view and fragment", () =>
            {
                var contentPage = new ViewerView();
                _viewerPageFragment = contentPage.CreateThemedFragment(this).Some();
                _viewerView = contentPage.Some();
            });

            var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
            var settingsRepository = realmFactory.GetRealmRepository<ISettingsRepository>(
                RealmHolder.Instance);


            // On each change of the reader mode, the current menu-visible state is pushed again;
            // HandleUpdateUiRequest reads the mode fresh, so the bars are recolored for the new
            // mode.
            settingsRepository.Reader
                .ObserveForChange(p => p.Mode, true)
                .Subscribe(_ =>
                {
                    var isMenuVisible = ViewModel.Map(vm => vm.MustShowStatusBar).ValueOr(false);
                    _updateSystemUiStream.OnNext(isMenuVisible);
                })
            .DisposeWith(_localSubscriptions);

            EventsHub.EventsStream<ViewerEvents.SwitchToPlayerRequest>()
                .ObserveOnUI()
                .Subscribe(SwitchToPlayer)
                .DisposeWith(_localSubscriptions);

            // RunInUIObserveOnUI puts the handler on the UI thread, where window flags must be
            // changed.
            _updateSystemUiStream.Throttle(TimeSpan.FromMilliseconds(100))
                .RunInUIObserveOnUI()
                .Subscribe(HandleUpdateUiRequest);

            var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
            var viewerMode = settingsReader.GetSettings(rs => rs.Mode);

            // Hides the bars directly, without the throttle, before any view model exists.
            HideSystemUi(viewerMode);
            stopwatch.Stop();
            this.LogDebug($"OnCreate finished in {stopwatch.ElapsedMilliseconds} ms");

        }

        private void SwitchToPlayer(ViewerEvents.SwitchToPlayerRequest request)
        {
            // The activity is passed along so the navigation service can leave the viewer from it.
            var droidNativeNavigationService = IoCContainer.Instance.Resolve<IDroidNativeNavigationService>();
            droidNativeNavigationService.SwitchToPlayer(this, request.EbookId, request.OpenEbookFailed);
        }

        private void HandleUpdateUiRequest(bool isMenuVisible)
        {
            this.LogDebug("HandleUpdateUiRequest");
            var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
            // The mode is read when the request is handled, so the bar colors follow the current
            // setting.
            var viewerMode = settingsReader.GetSettings(rs => rs.Mode);

            if (isMenuVisible)
            {
                ShowSystemUi(viewerMode);
            }
            else
            {
                HideSystemUi(viewerMode);
            }
        }

        private void ThemeContent()
        {
            var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
            var viewerMode = settingsReader.GetSettings(rs => rs.Mode);

            Microsoft.Maui.Graphics.Color contentBackground;

            // For example, Sepia gives Colors.SepiaLight for the content background; any other
            // mode throws.
            switch (viewerMode)
            {
                case ViewerMode.White:
                    contentBackground = Microsoft.Maui.Graphics.Colors.White;
                    break;
                case ViewerMode.Black:
                    contentBackground = Microsoft.Maui.Graphics.Colors.Black;
                    break;
                case ViewerMode.Sepia:
                    contentBackground = Colors.SepiaLight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewerMode));
            }

            LayoutContent.SetBackgroundColor(contentBackground.ToAndroid());
        }

        /// <summary>
        /// Any key press keeps the screen on. Menu always toggles the menu, while volume keys turn
        /// pages only when the view model allows it; each of these returns true as handled.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            this.LogDebug($"OnKeyDown keyCode={keyCode}");
            KeepScreenOn();

            Option<bool> fwdKey = ViewModel
                .Map(vm =>
                {
                    if (keyCode == Keycode.Menu)
                    {
                        _menuToggleSubject.OnNext(Unit.Default);
                        return true;
                    }
                    else if (vm.CanChangePageWithVolumeControlKeys
                             && keyCode == Keycode.VolumeUp)
                    {
                        _requestPageChangeSubject.OnNext(-1);
                        return true;
                    }
                    else if (vm.CanChangePageWithVolumeControlKeys
                             && keyCode == Keycode.VolumeDown)
                    {
                        _requestPageChangeSubject.OnNext(1);
                        return true;
                    }

                    return false;
                });

            // Filter turns Some(false) into None, so an unhandled key and a missing view model
            // both fall back to the base result.
            fwdKey = fwdKey.Filter(x => x);


            // base.OnKeyDown is evaluated as the argument on every call; its result is returned
            // only when the key was not handled here.
            return fwdKey.ValueOr(base.OnKeyDown(keyCode, e));
        }

        public override bool OnKeyUp(Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            this.LogDebug($"OnKeyUp keyCode={keyCode}");

            // Key up for volume keys is reported handled under the same condition as the page turn
            // in OnKeyDown.
            var fwdKey = ViewModel
                .Map(vm => vm.CanChangePageWithVolumeControlKeys
                         && (keyCode == Keycode.VolumeDown || keyCode == Keycode.VolumeUp));
            fwdKey = fwdKey.Filter(x => x);
            return fwdKey.ValueOr(base.OnKeyUp(keyCode, e));
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent ev)
        {
            // Only the initial touch down resets screen-on, not every move or up event.
            if (ev.Action == global::Android.Views.MotionEventActions.Down)
            {
                KeepScreenOn();
            }
            return base.DispatchTouchEvent(ev);
        }


        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            try
            {
                this.LogDebug($"OnConfigurationChanged started");

                base.OnConfigurationChanged(newConfig);

                // A finishing activity publishes no orientation change.
                if (IsFinishing)
                {
                    return;
                }

                // Orientation is published only when Forms is initialized; otherwise the case is
                // reported with the new orientation.
                if (IsInitialized)
                {
                    newConfig.PublishIfOrientationChanged();
                }
                else
                {
                    this.LogReport(new FormsNotInitializedException(), $"Orientation: {newConfig.Orientation}");
                }

                this.LogDebug("OnConfigurationChanged finished");
            }
            catch (Exception exception)
            {
                // The exception is reported with the configuration and rethrown, so the caller
                // still sees it.
                this.LogReport(exception, $"Exception in OnConfigurationChanged. Configuration: {newConfig}");
                throw;
            }
        }

        /// <summary>
        /// While onboarding is shown, back first tries to disable onboarding, and it closes the
        /// book only if that succeeds. With no onboarding service, back always goes to the view
        /// model. If the view model is not yet bound, back does nothing and the activity is not
        /// finished. While the reader's settings panel is open, back closes the panel.
        /// </summary>
        public override void OnBackPressed()
        {
            // The viewer navigation stack takes back first; GoBackAsync is started without
            // awaiting and the view model is not told.
            if (ViewerNavigationService.Map(service => service.CanGoBack).ValueOr(false))
            {
                _ = _viewerNavigationService.Value.GoBackAsync();
                return;
            }

            // Example: onboarding present and TryDisableHandlingEvent returns false gives
            // Some(false), and back stops here; returning true disposes the onboarding service and
            // goes on to the view model.
            var handleOnBackPressed = _viewerView
                .FlatMap(v => v.ViewerOnBoardingService)
                .Map(service =>
                {
                    var isDisabled = service.TryDisableHandlingEvent();
                    if (isDisabled)
                    {
                        service.Dispose();
                    }

                    return isDisabled;
                });

            // No view or no onboarding service gives None, which counts as true.
            if (handleOnBackPressed.ValueOr(true))
            {
                this.LogDebug($"OnBackPressed");

                ViewModel.MatchSome(viewModel => viewModel.GoBackCommand.Execute(null));
            }
        }

        protected override void OnDestroy()
        {
            this.LogDebug("OnDestroy");
            // The fragment is disposed before the references are dropped, so nothing below can
            // reuse it.
            _viewerPageFragment.MatchSome(fragment => fragment.Dispose());

            _viewerPageFragment = Option.None<Fragment>();
            _viewerView = Option.None<ViewerView>();
            // Clear disposes the settings and player-switch subscriptions but leaves the container
            // usable.
            _localSubscriptions.Clear();
            base.OnDestroy();

            ViewerNavigationService.MatchSome(navService => navService.OnDestroyViewer());
            // If OnPause ran while finishing, Destroy has already been called once on this view
            // model.
            ViewModel.MatchSome(vm => vm.Destroy());
            // Assigning None detaches ViewModelPropertyChanged from the old view model.
            ViewModel = Option.None<IViewerViewModel>();
        }

        protected override void OnResume()
        {
            this.LogDebug($"OnResume started");

            var stopwatch = Stopwatch.StartNew();
            // Cleared before the init stream is subscribed so that InitViewModel is not stopped by
            // a stale pause flag.
            _isPaused = false;
            base.OnResume();

            // A fresh throttled subscription for each resume; OnPause replaced the previous one
            // with Disposable.Empty, dropping any pending init.
            _initSubscription.Disposable = _initViewModelSubject
                .Throttle(InitViewModelThrottle)
                .ObserveOnUI()
                .Subscribe(_ => InitViewModel());

            // An existing view model is resumed at once; otherwise initialization is requested and
            // will call Resume itself.
            ViewModel.Match(Resume, () => _initViewModelSubject.OnNext(Unit.Default));

            // Paired with the removal in OnPause, so one handler is attached per resume.
            Window.DecorView
                .SystemUiVisibilityChange += SystemUiVisibilityChange;

            stopwatch.Stop();

            this.LogDebug($"OnResume finished in {stopwatch.ElapsedMilliseconds} ms");
        }

        private void Resume(IViewerViewModel vm)
        {
            // Recomputes the bars whenever MustShowStatusBar changes on the view model, observed
            // on the UI thread.
            _viewerStatusBarVisibleSubscription.Disposable = vm
                .ObserveForChange(viewer => viewer.MustShowStatusBar)
                .ObserveOnUI()
                .Subscribe(_ => UpdateSystemUi(vm.MustShowStatusBar));

            vm.OnResume();
            // Pushes the current value once, since ObserveForChange is relied on here only for
            // later changes.
            UpdateSystemUi(vm.MustShowStatusBar);

            // Page change and menu toggle subscriptions are rebuilt on each resume because OnPause
            // cancels them.
            _requestPageChangeSubscription.Disposable = _requestPageChangeSubject
                .Sample(PageChangeSample)
                .RunInUIObserveOnUI()
                .Subscribe(HandlePageChanged);

            _menuToggleSubscription.Disposable = _menuToggleSubject
                .Sample(MenuToggleSample)
                .RunInUIObserveOnUI()
                .Subscribe(_ => ToggleMenu());
        }

        /// <summary>
        /// Negative direction requests the previous page, positive the next page and zero does
        /// nothing; each command runs only if CanExecute allows it.
        /// </summary>
        private void HandlePageChanged(int pageChangeDirection)
        {
            this.LogDebug("HandlePageChanged");
            ViewModel.MatchSome(viewModel =>
            {
                if (pageChangeDirection < 0)
                {
                    if (viewModel.RequestPrevPageCommand.CanExecute(null))
                    {
                        viewModel.RequestPrevPageCommand.Execute(null);
                    }
                }
                else if (pageChangeDirection > 0)
                {
                    if (viewModel.RequestNextPageCommand.CanExecute(null))
                    {
                        viewModel.RequestNextPageCommand.Execute(null);
                    }
                }
            });
        }

        private void ToggleMenu()
        {
            this.LogDebug("ToggleMenu");
            ViewModel.MatchSome(viewModel =>
            {
                // Skipped silently when the command cannot execute.
                var command = viewModel.ToggleViewerMenuCommand;
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            });
        }

        protected override void OnPause()
        {
            this.LogDebug("OnPause started");

            var stopwatch = Stopwatch.StartNew();
            // When a phone leaves the viewer, portrait orientation is published.
            if (this.IsFinishing && Device.Idiom == TargetIdiom.Phone)
            {
                AppOrientationService.PublishIfOrientationChanged(ViewportOrientation.Portrait);
            }

            _isPaused = true;
            // Dropping the init subscription cancels a throttled init still waiting, so
            // InitViewModel cannot run while paused.
            _initSubscription.Disposable = Disposable.Empty;
            _menuToggleSubscription.Disposable = Disposable.Empty;
            _requestPageChangeSubscription.Disposable = Disposable.Empty;

            // OnSleep runs on every pause; Destroy only when the activity is finishing.
            ViewModel.MatchSome(vm =>
            {
                vm.OnSleep();
                if (!IsFinishing)
                {
                    return;
                }

                vm.Destroy();
            });

            // Stops bar updates from the view model until Resume subscribes again; the
            // _updateSystemUiStream subscription from OnCreate stays active.
            _viewerStatusBarVisibleSubscription.Disposable = Disposable.Empty;
            Window.DecorView
                .SystemUiVisibilityChange -= SystemUiVisibilityChange;
            base.OnPause();

            stopwatch.Stop();
            this.LogDebug($"OnPause finished in {stopwatch.ElapsedMilliseconds} ms");
        }

        public override void CloseViewWithoutSync()
        {
            // Does nothing until a view model has been assigned.
            _viewModel.MatchSome(viewModel => viewModel.CloseViewWithoutSync());
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            this.LogDebug($"OnWindowFocusChanged hasFocus={hasFocus}");
            base.OnWindowFocusChanged(hasFocus);

            if (!hasFocus)
            {
                return;
            }

            // Focus regained: without a view model this hides the bars.
            var isMenuVisible = ViewModel.Map(vm => vm.MustShowStatusBar).ValueOr(false);
            UpdateSystemUi(isMenuVisible);
        }

        public override void Finish()
        {
            this.LogDebug("Finish");
            // The page fragment is removed from the container and disposed before the activity
            // finishes; when OnCreate finishes early, FindFragmentById finds nothing and only
            // base.Finish runs.
            SupportFragmentManager
                .FindFragmentById(Resource.Id.page_fragment_container)
                .SomeNotNull()
                .MatchSome(pageFragment =>
                {
                    SupportFragmentManager
                        .BeginTransaction()
                        .Remove(pageFragment)
                        .Commit();
                    pageFragment.Dispose();
                });

            base.Finish();
        }

        private void ViewModelPropertyChanged(object sender,PropertyChangedEventArgs e)
        {
            // Any change of image preview visibility, whether shown or hidden, requests the
            // hidden-bar state.
            if (e.PropertyName == nameof(IViewerViewModel.IsImagePreviewVisible))
            {
                UpdateSystemUi(false);
            }
        }



        private void HideSystemUi(ViewerMode viewerMode)
        {
            this.LogDebug($"HideSystemUI");

            // Layout flags keep content drawn under the bars, and HideNavigation, Fullscreen and
            // ImmersiveSticky hide both bars until the user swipes them in.
            var statusBarVisibility =
                (StatusBarVisibility)(SystemUiFlags.LayoutStable |
                                      SystemUiFlags.LayoutHideNavigation |
                                      SystemUiFlags.LayoutFullscreen |
                                      SystemUiFlags.HideNavigation |
                                      SystemUiFlags.Fullscreen |
                                      SystemUiFlags.ImmersiveSticky);

            // Light modes ask for dark status and navigation bar icons, so they stay visible on a
            // light bar color.
            if (viewerMode == ViewerMode.Sepia || viewerMode == ViewerMode.White)
            {
                statusBarVisibility |= (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LightNavigationBar);
            }

            var color = viewerMode.ToViewerBackgroundColor().ToAndroid();
            Window.SetStatusBarColor(color);
            Window.SetNavigationBarColor(color);

            // Flags are written only when they differ from the current value, so repeated calls
            // with the same mode leave the decor view untouched.
            if (Window.DecorView.SystemUiVisibility != statusBarVisibility)
            {
                Window.DecorView.SystemUiVisibility = statusBarVisibility;
            }
        }

        private void ShowSystemUi(ViewerMode viewerMode)
        {
            this.LogDebug($"ShowSystemUI");

            // Keeps the same layout flags as HideSystemUi but drops the hide flags, so the bars
            // appear while the content layout does not move.
            var statusBarVisibility =
                (StatusBarVisibility)(SystemUiFlags.LayoutStable |
                                      SystemUiFlags.LayoutHideNavigation |
                                      SystemUiFlags.LayoutFullscreen);

            if (viewerMode == ViewerMode.Sepia || viewerMode == ViewerMode.White)
            {
                statusBarVisibility |= (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LightNavigationBar);
            }

            var color = viewerMode.ToViewerBackgroundColor().ToAndroid();
            Window.SetStatusBarColor(color);
            Window.SetNavigationBarColor(color);

            if (Window.DecorView.SystemUiVisibility != statusBarVisibility)
            {
                Window.DecorView.SystemUiVisibility = statusBarVisibility;
            }
        }

        private void UpdateSystemUi(bool isMenuVisible)
        {
            this.LogDebug($"{nameof(UpdateSystemUi)} {isMenuVisible}");

            // Calls only enqueue the request; HandleUpdateUiRequest applies the last value after
            // 100 ms of quiet.
            _updateSystemUiStream.OnNext(isMenuVisible);
        }

        private void SystemUiVisibilityChange(object sender, global::Android.Views.View.SystemUiVisibilityChangeEventArgs e)
        {
            if (_swallowSystemUiEvent)
            {
                _swallowSystemUiEvent = false;
                return;
            }

            this.LogDebug($"SystemUiVisibilityChange Visibility {e.Visibility}");

            // This exact flag combination, the immersive hidden state, needs no reaction.
            if (e.Visibility == (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen))
            {
                return;
            }

            var isRatingViewShown = ViewModel.Map(vm=>vm.IsRatingViewShown).ValueOr(false);

            // While the rating view is shown the bars are hidden again at once, using the view
            // model's reader mode or White without one, and no update is queued.
            if (isRatingViewShown)
            {
                HideSystemUi(ViewModel.Map(vm=>vm.ReaderSettings.Mode).ValueOr(ViewerMode.White));
                return;
            }
            else if (e.Visibility == StatusBarVisibility.Visible)
            {
                // The bars were swiped in during plain reading, with no selection, menu, search
                // results or image preview and content already loaded, so the viewer menu is
                // toggled to match.
                ViewModel.MatchSome(vm =>
                {
                    if (!vm.HasSelection
                        && !vm.IsViewerMenuVisible
                        && !vm.IsSearchResultLayoutVisible
                        && !vm.IsImagePreviewVisible
                        && vm.HasLoadedContentAtLeastOnce)
                    {
                        vm.ToggleViewerMenuCommand.Execute(null);
                    }
                });
            }
 
            // Either the status bar or an image preview keeps the bars shown; without a view model
            // they are hidden.
            var isMenuVisible = ViewModel.Map(vm => vm.MustShowStatusBar || vm.IsImagePreviewVisible).ValueOr(false);
            UpdateSystemUi(isMenuVisible);
        }

        private void KeepScreenOn()
        {
            // Does nothing while finishing or before a view model exists.
            if (IsFinishing)
            {
                return;
            }

            ViewModel.MatchSome(viewModel => viewModel.KeepScreenOn());
        }
    }
}
