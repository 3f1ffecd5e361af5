/*
 * Hosts the playback settings panel and swaps one child settings fragment at a time into its
 * sub-menu container. It starts with either the main audio menu or, when built for the playback
 * sub-menu only, the sub-menu list. Each time a child is shown, overlay taps on the panel are
 * republished as a BackgroundTapped event, and for the sleep-mode menu so are start-countdown
 * requests. These subscriptions live in _childSubscription and are cleared before the next child
 * is wired up. Theme change events reach the panel and whichever child is currently tracked, and
 * OnDestroyView tears all of this down and disposes the view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player.Settings;
using Optional;
using Optional.Unsafe;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Player.Settings
{
    public class PlaybackSettingsFragment : Fragment
    {
        /// <summary>
        /// Fixed at construction and passed to the view model resolver; the parameterless
        /// constructor makes it false.
        /// </summary>
        private readonly bool _showOnlyPlaybackSubMenu;
        private IPlayerSettingsViewModel _vm;
        /// <summary>
        /// After any switch, at most one of these two options holds a fragment, because
        /// ResetFragments clears both before the newly shown child is stored; UpdateAppTheme
        /// forwards only to the tracked one.
        /// </summary>
        private Option<MainAudioSettingsFragment> _mainAudioSettingsFragment;
        private Option<BaseSubMenuFragment> _subMenuSettingsFragment;

        public PlaybackSettingsFragment() : this(false)
        { }

        public PlaybackSettingsFragment(bool showOnlyPlaybackSubMenu)
        {
            _showOnlyPlaybackSubMenu = showOnlyPlaybackSubMenu;
        }

        public PlaybackSettingsFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        { }

        /// <summary>
        /// Holds the subscriptions tied to the currently shown child; Clear disposes them but keeps
        /// the collection usable for the next child, unlike Dispose.
        /// </summary>
        private readonly CompositeDisposable _childSubscription = new CompositeDisposable();
        /// <summary>
        /// Assigning a new disposable to a SerialDisposable disposes the previous one, so
        /// recreating the view never leaves two theme subscriptions alive.
        /// </summary>
        private readonly SerialDisposable _appThemeSubscription = new SerialDisposable();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_playback_settings, container, false);

            // The view model is resolved anew on every view creation and disposed in
            // OnDestroyView.
            _vm = IoCContainer.Instance.Resolve<IPlayerSettingsViewModel, bool>(_showOnlyPlaybackSubMenu);

            if (!_showOnlyPlaybackSubMenu)
            {
                var mainAudioSettingsFragment = new MainAudioSettingsFragment(_vm);
                var component = PlaybackSettingsComponent(view);
                // If the component is missing, the empty observable is subscribed instead; it
                // completes at once, so nothing is ever published.
                component
                    .Map(x => x.OverlayTappedStream)
                    .ValueOr(Observable.Empty<Unit>)
                    .Subscribe(_ => EventsHub.Publish(PlaybackSettingUiEvent.BackgroundTapped))
                    .DisposeWith(_childSubscription);

                ChildFragmentManager
                    .BeginTransaction()
                    .Add(Resource.Id.container_sub_menu, mainAudioSettingsFragment)
                    .Commit();

                _mainAudioSettingsFragment = mainAudioSettingsFragment.SomeNotNull();
            }
            else
            {
                var subMenuSettingsFragment = new SubMenuSettingsFragment(_vm);

                var component = PlaybackSettingsComponent(view);
                component
                    .Map(x => x.OverlayTappedStream)
                    .ValueOr(Observable.Empty<Unit>)
                    .Subscribe(_ => EventsHub.Publish(PlaybackSettingUiEvent.BackgroundTapped))
                    .DisposeWith(_childSubscription);

                ChildFragmentManager
                    .BeginTransaction()
                    .Add(Resource.Id.container_sub_menu, subMenuSettingsFragment)
                    .Commit();

                // The explicit type argument produces an Option<BaseSubMenuFragment>, since an
                // Option<SubMenuSettingsFragment> would not convert to the field's type.
                _subMenuSettingsFragment = subMenuSettingsFragment.SomeNotNull<BaseSubMenuFragment>();
            }

            _appThemeSubscription.Disposable = EventsHub.EventsStream<Xamarin.Forms.OSAppTheme>().ObserveOnUI().Subscribe(_ =>
            {
                UpdateAppTheme();
            });
            return view;
        }

        private void UpdateAppTheme()
        {
            // View is null once the fragment's view is gone, in which case the helper returns None
            // and the panel update is skipped.
            var component = PlaybackSettingsComponent(View);
            component.MatchSome(component => component.UpdateTheme());

            _mainAudioSettingsFragment.MatchSome(fragment => fragment.UpdateAppTheme());
            _subMenuSettingsFragment.MatchSome(fragment => fragment.UpdateAppTheme());
        }

        private Option<PlaybackSettingsComponent> PlaybackSettingsComponent(View view)
        {
            // A null view yields None; otherwise the lookup result is wrapped as it is.
            return view.SomeNotNull().Map(v => v.FindViewById<PlaybackSettingsComponent>(Resource.Id.playback_settings_component));
        }

        public void ShowListSubMenu()
        {
            var listSubMenuFragment = new SubMenuSettingsFragment(_vm);
            // Drops the previous child's subscriptions before ShowSubMenu adds the overlay
            // subscription for the new one.
            _childSubscription.Clear();

            ShowSubMenu(listSubMenuFragment);
        }

        public void ShowSleepModeSubMenu()
        {
            var sleepModeFragment = new SleepModeSettingsFragment(_vm);
            // Cleared before the countdown subscription is added so that the new subscription
            // survives; ShowSubMenu adds to the collection without clearing it.
            _childSubscription.Clear();

            // Starting a countdown publishes BackgroundTapped, the same event an overlay tap
            // sends.
            EventsHub
                .EventsStream<SleepModeEvents.StartCountdownRequest>()
                .Subscribe(_ => EventsHub.Publish(PlaybackSettingUiEvent.BackgroundTapped))
                .DisposeWith(_childSubscription);

            ShowSubMenu(sleepModeFragment);
        }

        private void ShowSubMenu(BaseSubMenuFragment fragment)
        {
            var component = PlaybackSettingsComponent(View);
            component
                .Map(x => x.OverlayTappedStream)
                .ValueOr(Observable.Empty<Unit>)
                .Subscribe(_ => EventsHub.Publish(PlaybackSettingUiEvent.BackgroundTapped))
                .DisposeWith(_childSubscription);

            // CommitAllowingStateLoss lets the switch go through even after the activity has saved
            // its state, at the cost of the change not being kept in that saved state.
            ChildFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.fragment_fade_enter, Resource.Animation.fragment_slide_left_exit)
                .Replace(Resource.Id.container_sub_menu, fragment)
                .CommitAllowingStateLoss();

            // Clearing both options and then storing only the new fragment keeps theme updates
            // aimed at the child now in the container.
            ResetFragments();

            _subMenuSettingsFragment = fragment.SomeNotNull();
        }

        public override void OnDestroyView()
        {
            _childSubscription.Clear();
            // Replacing with the empty disposable disposes the theme subscription while leaving
            // the SerialDisposable reusable if the view is created again.
            _appThemeSubscription.Disposable = Disposable.Empty;
            ResetFragments();
            // Null-conditional because _vm is only set once OnCreateView has run.
            _vm?.Dispose();
            base.OnDestroyView();
        }

        public void BackToMainMenu()
        {
            _childSubscription.Clear();
            var mainAudioSettingsFragment = new MainAudioSettingsFragment(_vm);

            var component = PlaybackSettingsComponent(View);
            component
                .Map(x => x.OverlayTappedStream)
                .ValueOr(Observable.Empty<Unit>)
                .Subscribe(_ => EventsHub.Publish(PlaybackSettingUiEvent.BackgroundTapped))
                .DisposeWith(_childSubscription);

            // Uses a different enter and exit animation pair from ShowSubMenu, but otherwise
            // follows the same replace-then-track sequence.
            ChildFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.fragment_slide_right_enter, Resource.Animation.fragment_fade_exit)
                .Replace(Resource.Id.container_sub_menu, mainAudioSettingsFragment)
                .CommitAllowingStateLoss();

            ResetFragments();

            _mainAudioSettingsFragment = mainAudioSettingsFragment.SomeNotNull();
        }

        private void ResetFragments()
        {
            _mainAudioSettingsFragment = Option.None<MainAudioSettingsFragment>();
            _subMenuSettingsFragment = Option.None<BaseSubMenuFragment>();
        }
    }
}
