/*
 * Drives navigation inside the player activity by swapping fragments in its single fragment
 * container. It is a lazily created singleton. Every public operation goes through `Navigate`,
 * which lets only one navigation run at a time and does nothing when the current activity is not a
 * `PlayerActivity`. Each run raises a change for `CanGoBack`. The settings fragment created last
 * is held weakly so that the submenu calls can forward to it later.
 */
using AndroidX.Fragment.App;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Player.Settings;
using Ralmetra.Player;
using Optional;
using Prism.Mvvm;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Optional.Unsafe;
using Xamarin.Essentials;
using static Ralmetra.Core.Utils.Client.ObservableFactory;

namespace Ralmetra.Droid.Player
{
    public class DroidPlaybackNavigationService : BindableBase, IPlayerNavigationService
    {
        /// <summary>
        /// Set by `ShowSettings` and `ShowPlaybackSpeedSubMenu`. The submenu methods act on it only
        /// if it has not been collected.
        /// </summary>
        WeakReference<PlaybackSettingsFragment> _settingsFragment;
        /// <summary>
        /// With an initial and maximum count of one, concurrent navigations queue here and run one
        /// after another.
        /// </summary>
        readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);

        public static IPlayerNavigationService Instance => LazyInstance.Value;

        private DroidPlaybackNavigationService()
        {
        }

        /// <summary>
        /// True only when the current activity is the player, its container holds a fragment, and
        /// that fragment is not being removed. In every other case it is false.
        /// </summary>
        public bool CanGoBack => PlayerView
            .FlatMap(activity => activity.SupportFragmentManager.FindFragmentById(Resource.Id.aMediaPlayer_fragment_container).SomeNotNull())
            .Map(fragment => !fragment.IsRemoving)
            .ValueOr(false);

        private Option<PlayerActivity> PlayerView => Xamarin.Essentials.Platform.CurrentActivity.SomeWhen(activity => activity is PlayerActivity)
            .Map(activity => (PlayerActivity)activity);

        public async Task ShowSettings()
        {
            await Navigate(view =>
            {
                // `ShowSettings` and `ShowPlaybackSpeedSubMenu` differ only in the boolean passed
                // to this constructor. Replace discards whatever fragment the container already
                // held.
                var settingsFragment = new PlaybackSettingsFragment(false);
                _settingsFragment = new WeakReference<PlaybackSettingsFragment>(settingsFragment);
                view.SupportFragmentManager.BeginTransaction()
                    .SetTransition(FragmentTransaction.TransitFragmentFade)
                    .Replace(Resource.Id.aMediaPlayer_fragment_container, settingsFragment)
                    .Commit();
            });
        }

        public async Task HideSettings()
        {
            await Navigate(view =>
            {
                // Removes whatever fragment occupies the container, not only a settings fragment.
                // An empty container leaves the view unchanged.
                view.SupportFragmentManager.FindFragmentById(Resource.Id.aMediaPlayer_fragment_container).SomeNotNull()
                    .MatchSome(fragment =>
                    {
                        view.SupportFragmentManager.BeginTransaction()
                            .SetTransition(FragmentTransaction.TransitFragmentFade)
                            .Remove(fragment)
                            .Commit();
                    });
            });
        }

        public async Task ShowSettingsSubMenu()
        {
            await NavigateOnSettingsFragment(fragment => fragment.ShowListSubMenu());
        }

        public async Task ShowSleepModeSubMenu()
        {
            await NavigateOnSettingsFragment(fragment => fragment.ShowSleepModeSubMenu());
        }

        public async Task CloseSubMenu()
        {
            await NavigateOnSettingsFragment(fragment => fragment.BackToMainMenu());
        }

        public async Task<bool> NavigateBack()
        {
            // Yields true only when a fragment was removed. It yields false when the container is
            // empty, the activity is not the player, or the action threw.
            var result = await Navigate(view =>
            {
                var isBack = view.SupportFragmentManager.FindFragmentById(Resource.Id.aMediaPlayer_fragment_container).SomeNotNull()
                    .Map(fragment =>
                    {
                        view.SupportFragmentManager.BeginTransaction()
                            .SetTransition(FragmentTransaction.TransitFragmentFade)
                            .Remove(fragment)
                            .Commit();
                        return true;
                    })
                    .ValueOr(false);
                return isBack;
            });
            return result.ValueOr(false);
        }

        public async Task ShowPlaybackSpeedSubMenu()
        {
            await Navigate(view =>
            {
                var settingsFragment = new PlaybackSettingsFragment(true);
                _settingsFragment = new WeakReference<PlaybackSettingsFragment>(settingsFragment);
                view.SupportFragmentManager.BeginTransaction()
                    .SetTransition(FragmentTransaction.TransitFragmentFade)
                    .Replace(Resource.Id.aMediaPlayer_fragment_container, settingsFragment)
                    .Commit();
            });
        }

        /// <summary>
        /// Wraps the action so that it returns `Unit`, letting the void operations share the single
        /// generic path below.
        /// </summary>
        private async Task Navigate(Action<PlayerActivity> uiAction)
        {
            await Navigate(view =>
            {
                uiAction(view);
                return Unit.Default;
            });
        }

        /// <summary>
        /// The UI action's result is wrapped with `SomeNotNull`, so a null result and an exception
        /// both end as None. `Unit` results always become Some.
        /// </summary>
        private async Task<Option<T>> Navigate<T>(Func<PlayerActivity, T> uiAction)
        {
            await _navigationSemaphore.WaitAsync();
            var result = await PlayerView.MapAsync(async view =>
            {
                try
                {
                    // The action runs through the observable helpers, and any exception it raises
                    // lands in the catch below instead of reaching the caller.
                    var res = await CreateSingle(() => uiAction(view)).RunInUIObserveOnUI();
                    return res.SomeNotNull();
                }
                catch (Exception)
                {
                    return Option.None<T>();
                }
            });
            // Raised after every navigation, even one that changed nothing, and before the
            // semaphore is released.
            RaisePropertyChanged(nameof(CanGoBack));
            _navigationSemaphore.Release();
            return result;
        }

        private async Task NavigateOnSettingsFragment(Action<PlaybackSettingsFragment> action)
        {
            await Navigate(view =>
            {
                // If the weakly held fragment is gone, the call completes without doing anything.
                if (_settingsFragment.TryGetTarget(out var fragment))
                {
                    action(fragment);
                }
            });
        }

        /// <summary>
        /// `Lazy` in its default thread-safe mode runs the private constructor at most once.
        /// </summary>
        static readonly Lazy<IPlayerNavigationService> LazyInstance = new Lazy<IPlayerNavigationService>(() => new DroidPlaybackNavigationService());
    }
}
