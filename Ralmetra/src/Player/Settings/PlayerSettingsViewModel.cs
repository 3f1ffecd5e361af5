using System.Reactive.Disposables;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.ViewModels;
using Optional;

namespace Ralmetra.Player.Settings
{
    /// <summary>
    /// The player's settings: the main list (speed, jump intervals, sleep timer) and the sub-menu
    /// opened from it. A value picked in a sub-menu is stored in the audio settings and the list
    /// shows again; back leaves the sub-menu unchanged. The panel shows each through the player's
    /// navigation, and a tap beside it closes it.
    /// </summary>
    public class PlayerSettingsViewModel : ViewModelBase, IPlayerSettingsViewModel
    {
        /// <summary>Jump intervals offered, in seconds.</summary>
        private static readonly int[] JumpIntervals = { 10, 15, 30, 45, 60 };

        private readonly IContainer _container;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private Option<ISubMenuViewModel> _currentSubMenu;

        public PlayerSettingsViewModel(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            _container = container;
            Settings = container.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(RealmHolder.Instance).Audio;
            SleepModeState = container.Resolve<ISleepModeStateModel>();
            _subscriptions.Add(EventsHub.EventsStream<PlaybackSettingUiEvent>().Subscribe(OnUiEvent));
            _subscriptions.Add(EventsHub.EventsStream<SubMenuEvents.ItemSelected>().Subscribe(selected => OnItemSelected(selected.SelectedItem)));
        }

        public IAudioSettings Settings { get; }

        public Option<ISubMenuViewModel> CurrentSubMenu
        {
            get => _currentSubMenu;
            private set => SetProperty(ref _currentSubMenu, value);
        }

        public ISleepModeStateModel SleepModeState { get; }

        private void OnUiEvent(PlaybackSettingUiEvent uiEvent)
        {
            switch (uiEvent)
            {
                case PlaybackSettingUiEvent.PlaybackSpeedTapped:
                    Open(new ListSubMenuViewModel(AudioSubMenuKind.PlaybackSpeed, StringResources.PlaybackSpeed,
                        PlayerViewModel.PlaybackSpeeds.Select(speed => Item(speed, $"{speed:0.##}x", Math.Abs(speed - Settings.PlaybackSpeed) < 0.001f))));
                    break;
                case PlaybackSettingUiEvent.JumpForwardTapped:
                    Open(JumpMenu(AudioSubMenuKind.JumpForwardInterval, StringResources.JumpForward, Settings.SkipTimeForward));
                    break;
                case PlaybackSettingUiEvent.JumpBackwardTapped:
                    Open(JumpMenu(AudioSubMenuKind.JumpBackwardInterval, StringResources.JumpBackward, Settings.SkipTimeBack));
                    break;
                case PlaybackSettingUiEvent.SleepModeValueTapped:
                    Open(new SleepModeSubMenuViewModel(Settings));
                    break;
                case PlaybackSettingUiEvent.BackButtonTapped:
                    CurrentSubMenu = Option.None<ISubMenuViewModel>();
                    Navigation.CloseSubMenu();
                    break;
                case PlaybackSettingUiEvent.BackgroundTapped:
                    CurrentSubMenu = Option.None<ISubMenuViewModel>();
                    Navigation.HideSettings();
                    break;
            }
        }

        private void OnItemSelected(ISelectableItem item)
        {
            CurrentSubMenu.MatchSome(menu =>
            {
                switch (menu.Kind)
                {
                    case AudioSubMenuKind.PlaybackSpeed:
                        item.GetValue<float>().MatchSome(Settings.UpdatePlaybackSpeed);
                        break;
                    case AudioSubMenuKind.JumpForwardInterval:
                        item.GetValue<int>().MatchSome(Settings.UpdateJumpForwardTime);
                        break;
                    case AudioSubMenuKind.JumpBackwardInterval:
                        item.GetValue<int>().MatchSome(Settings.UpdateJumpBackwardTime);
                        break;
                    default:
                        return;
                }
                CurrentSubMenu = Option.None<ISubMenuViewModel>();
                Navigation.CloseSubMenu();
            });
        }

        private IPlayerNavigationService Navigation => _container.Resolve<IPlayerNavigationService>();

        private void Open(ISubMenuViewModel menu)
        {
            CurrentSubMenu = menu.Some();
            if (menu is ISleepModeSubMenuViewModel)
            {
                Navigation.ShowSleepModeSubMenu();
            }
            else
            {
                Navigation.ShowSettingsSubMenu();
            }
        }

        private static ListSubMenuViewModel JumpMenu(AudioSubMenuKind kind, string title, int current) =>
            new ListSubMenuViewModel(kind, title, JumpIntervals.Select(seconds => Item(seconds, $"{seconds} s", seconds == current)));

        private static ISelectableItem Item<T>(T value, string title, bool isSelected) =>
            new SelectableItem<T>(value, title) { IsSelected = isSelected };

        public override void Destroy()
        {
            Dispose();
            base.Destroy();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
