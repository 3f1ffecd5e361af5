using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Prism.Commands;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Sync;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.ViewModels;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;

namespace Ralmetra.MainMenu.Settings
{
    /// <summary>
    /// The general settings: reader (page animation, volume keys, two columns, hyphenation,
    /// position and chapter-left displays), audiobook (left-to-play display, car view when a
    /// Bluetooth device connects, which may first ask for the Bluetooth permission), downloads over
    /// the mobile network and Kindle sync (not while a Kindle sync or transfer runs). The country
    /// (only while no user is logged in) and the theme open their own sub-settings.
    /// </summary>
    public class AppSettingsViewModel : ViewModelBase, IAppSettingsViewModel
    {
        private readonly ISettingsReader _settingsReader;
        private readonly ISettingsWriter _settingsWriter;
        private readonly IRealmFactory _realmFactory;
        private readonly IPlatformInfo _platformInfo;
        private readonly IBluetoothPermissionService _bluetoothPermissionService;
        private readonly Subject<SubSettingsViewKind> _subSettingsViewRequests = new();
        private readonly CompositeDisposable _subscriptions = new();
        private bool _canToggleKindleSync = true;

        public AppSettingsViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _settingsReader = container.Resolve<ISettingsReader>();
            _settingsWriter = container.Resolve<ISettingsWriter>();
            _realmFactory = container.Resolve<IRealmFactory>();
            _platformInfo = container.Resolve<IPlatformInfo>();
            _bluetoothPermissionService = container.Resolve<IBluetoothPermissionService>();

            ReaderSettings = _settingsReader.GetSettings<IReaderSettings>(r => r);
            AudioSettings = _settingsReader.GetSettings<IAudioSettings>(a => a);
            CanChangeCountry = !_settingsReader.GetSettings(c => c.IsUserLoggedIn);
            CanShowKindleSyncEnabled = _platformInfo.IsDroid;

            SwitchPageAnimationSettingCommand = new DelegateCommand(() => ReaderPageAnimation = !ReaderPageAnimation);
            SwitchVolumeButtonsSettingCommand = new DelegateCommand(() => ReaderVolumeButtons = !ReaderVolumeButtons);
            SwitchColumnNumbersInLandscapeCommand = new DelegateCommand(() => ReaderTwoColumnsInLandscape = !ReaderTwoColumnsInLandscape);
            SwitchHyphenationCommand = new DelegateCommand(() => ReaderUseHyphenation = !ReaderUseHyphenation);
            ChangePositionDisplayModeCommand = new DelegateCommand(() => WriteReader(r => r.SwitchPositionDisplayMode(), nameof(ReaderSettings)));
            ChangeChapterLeftDisplayModeCommand = new DelegateCommand(() => WriteReader(r => r.SwitchChapterLeftDisplayMode(), nameof(ReaderSettings)));
            ToggleAudioLeftToPlayDisplayModeCommand = new DelegateCommand(() =>
            {
                WriteAudio(a => a.TogglePositionDisplayMode());
                RaisePropertyChanged(nameof(AudioSettings));
            });
            ToggleAutomaticCarViewCommand = new DelegateCommand(ToggleAutomaticCarView);
            ToggleAllowDownloadOnGsmCommand = new DelegateCommand(() => AllowDownloadOnGsm = !AllowDownloadOnGsm);
            ToggleKindleSyncEnabledCommand = new DelegateCommand(() =>
            {
                if (!CanToggleKindleSync)
                {
                    return;
                }

                KindleSyncEnabledChangeRequested.Publish(!KindleSyncEnabled);
                KindleSyncEnabled = !KindleSyncEnabled;
            });
            ChangeCountryCommand = new DelegateCommand(() =>
            {
                if (CanChangeCountry)
                {
                    _subSettingsViewRequests.OnNext(SubSettingsViewKind.Country);
                }
            });
            ToggleThemeCommand = new DelegateCommand(() => _subSettingsViewRequests.OnNext(SubSettingsViewKind.Theme));
            EventsHub.EventsStream<AccountSettingsEvents.ThemeModeChanged>()
                .Subscribe(_ => RaisePropertyChanged(nameof(Theme)))
                .DisposeWith(_subscriptions);

            if (CanShowKindleSyncEnabled)
            {
                container.Resolve<IKindleSyncManager>().IsSynchronizing.StartWith(false)
                    .CombineLatest(container.Resolve<IKindleTransferManager>().IsTransferring.StartWith(false),
                        (isSynchronizing, isTransferring) => !isSynchronizing && !isTransferring)
                    .DistinctUntilChanged()
                    .Subscribe(canToggle => CanToggleKindleSync = canToggle)
                    .DisposeWith(_subscriptions);
            }
        }

        public bool ReaderPageAnimation
        {
            get => _settingsReader.GetSettings((IReaderSettings r) => r.UsePageAnimation);
            set => WriteReader(r => r.UpdateUsePageAnimation(value), nameof(ReaderPageAnimation));
        }

        public bool ReaderVolumeButtons
        {
            get => _settingsReader.GetSettings((IReaderSettings r) => r.ChangePagesByVolumeControls);
            set => WriteReader(r => r.UpdateReaderVolumeSetting(value), nameof(ReaderVolumeButtons));
        }

        public bool ReaderTwoColumnsInLandscape
        {
            get => _settingsReader.GetSettings((IReaderSettings r) => r.ShowTwoColumnsInLandscape);
            set => WriteReader(r => r.UpdateShowTwoColumnsInLandscape(value), nameof(ReaderTwoColumnsInLandscape));
        }

        public bool ReaderUseHyphenation
        {
            get => _settingsReader.GetSettings((IReaderSettings r) => r.UseHyphenation);
            set => WriteReader(r => r.UpdateUseHyphenation(value), nameof(ReaderUseHyphenation));
        }

        public bool TurnCarModeWhenBtDetected
        {
            get => _settingsReader.GetSettings((IAudioSettings a) => a.AutomaticCarView);
            set
            {
                WriteAudio(a => a.UpdateAutomaticCarView(value));
                RaisePropertyChanged();
            }
        }

        public bool AllowDownloadOnGsm
        {
            get => _settingsReader.GetSettings((IAccountSettings a) => a.AllowDownloadOnGsm);
            set
            {
                _settingsWriter.WriteSettings((IAccountSettings a) => a.UpdateAllowDownloadOnGsm(value));
                RaisePropertyChanged();
            }
        }

        public bool KindleSyncEnabled
        {
            get => _settingsReader.GetSettings((IAccountSettings a) => a.KindleSyncEnabled);
            set
            {
                _settingsWriter.WriteSettings((IAccountSettings a) => a.UpdateKindleSyncEnabled(value));
                RaisePropertyChanged();
            }
        }

        public bool CanToggleKindleSync
        {
            get => _canToggleKindleSync;
            set => SetProperty(ref _canToggleKindleSync, value);
        }

        public bool CanShowKindleSyncEnabled { get; }

        public ICommand SwitchPageAnimationSettingCommand { get; }

        public ICommand SwitchVolumeButtonsSettingCommand { get; }

        public ICommand ChangeCountryCommand { get; }

        public string CurrentCountry => _settingsReader.GetSettings((IAccountSettings a) => a.Country).LocalizedName();

        public bool CanChangeCountry { get; }

        public IObservable<SubSettingsViewKind> SubSettingsViewRequestStream => _subSettingsViewRequests.AsObservable();

        public ICommand SwitchColumnNumbersInLandscapeCommand { get; }

        public ICommand ChangePositionDisplayModeCommand { get; }

        public IReaderSettings ReaderSettings { get; }

        public ICommand ChangeChapterLeftDisplayModeCommand { get; }

        public IAudioSettings AudioSettings { get; }

        public ICommand ToggleAudioLeftToPlayDisplayModeCommand { get; }

        public ICommand ToggleThemeCommand { get; }

        public string Theme => _settingsReader.GetSettings((IAccountSettings a) => a.Theme) switch
        {
            UITheme.Light => StringResources.ThemeLight,
            UITheme.Dark => StringResources.ThemeDark,
            _ => StringResources.ThemeSystem,
        };

        public ICommand ToggleAutomaticCarViewCommand { get; }

        public ICommand SwitchHyphenationCommand { get; }

        public ICommand ToggleAllowDownloadOnGsmCommand { get; }

        public ICommand ToggleKindleSyncEnabledCommand { get; }

        public void Clear()
        {
            _subscriptions.Clear();
        }

        private void WriteReader(Action<IReaderSettings> write, string propertyName)
        {
            _settingsWriter.WriteSettings(write);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// The audio settings have no writer of their own: they are changed in the stored settings.
        /// </summary>
        private void WriteAudio(Action<IAudioSettings> write) =>
            _realmFactory.WithRealm(realm => write(_realmFactory.GetRealmRepository<ISettingsRepository>(realm).Audio));

        /// <summary>
        /// Turning the car view on where the platform needs the Bluetooth permission asks for it
        /// first and stays off when it is refused.
        /// </summary>
        private void ToggleAutomaticCarView()
        {
            if (TurnCarModeWhenBtDetected || !_platformInfo.RequiresBluetoothPermission)
            {
                TurnCarModeWhenBtDetected = !TurnCarModeWhenBtDetected;
                return;
            }

            _bluetoothPermissionService.RequestPermission()
                .Take(1)
                .ObserveOnUI()
                .Subscribe(status =>
                {
                    if (status == PermissionStatus.Granted)
                    {
                        TurnCarModeWhenBtDetected = true;
                    }
                    else
                    {
                        BluetoothMissingPermission.Publish(status.ToString());
                        RaisePropertyChanged(nameof(TurnCarModeWhenBtDetected));
                    }
                })
                .DisposeWith(_subscriptions);
        }
    }
}
