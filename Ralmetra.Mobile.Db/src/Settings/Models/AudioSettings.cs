/*
 * Keeps the audio player's settings in a Realm object. Enums are stored as ints and the sleep
 * timer as whole seconds, with typed read-only views over them. Every change goes through
 * this.Write. The speed and skip updaters report old and new values to analytics first and publish
 * a settings event after the write. OnPropertyChanged passes changes of the int fields on to their
 * enum views, and the defaults are rebuilt from the constants below, with car view depending on
 * the platform.
 */
using System;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using PropertyChanged;
using Realms;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    [Preserve(AllMembers = true)]
    internal class AudioSettings : RealmObject, IAudioSettings, IImportAudioSettings
    {
        /// <summary>
        /// Assigned to Id by every instance's initializer, so each AudioSettings carries the same
        /// primary key value, 1.
        /// </summary>
        public const int AudioSettingsId = 1;
        /// <summary>
        /// Sleep timer default in seconds; TimeToSleep turns 1800 into 00:30:00.
        /// </summary>
        public const int DefaultTimeToSleep = 1800;
        public const bool DefaultAutomaticCarView = true;

        private const float DefaultPlaybackSpeed = 1.0F;
        private const int DefaultSkipTimeForward = 30;
        private const int DefaultSkipTimeBack = 30;
        private const AudioPositionDisplayMode DefaultPositionDisplayMode = AudioPositionDisplayMode.Remaining;
        private const PreferredPlayerView DefaultPreferredView = PreferredPlayerView.Full;
        private const bool DefaultInformAboutTts = true;

        /// <summary>
        /// Stored properties are marked DoNotNotify so the PropertyChanged weaver leaves their
        /// setters alone; their change notifications reach this class through the overridden
        /// OnPropertyChanged.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        public int Id { get; set; } = AudioSettingsId;

        [DoNotNotify]
        public float PlaybackSpeed { get; set; } = DefaultPlaybackSpeed;

        [DoNotNotify]
        public int SkipTimeForward { get; set; } = DefaultSkipTimeForward;

        [DoNotNotify]
        public int SkipTimeBack { get; set; } = DefaultSkipTimeBack;
        
        [DoNotNotify]
        public int TimeToSleepValue { get; set; } = DefaultTimeToSleep;
        
        public TimeSpan TimeToSleep => TimeSpan.FromSeconds(TimeToSleepValue);
        
        /// <summary>
        /// The enum is persisted as its int value; PositionDisplayMode is a plain cast, so an int
        /// matching no member comes back as an undefined enum value.
        /// </summary>
        [DoNotNotify]
        public int PositionDisplayModeValue { get; set; } = (int)DefaultPositionDisplayMode;
        
        public AudioPositionDisplayMode PositionDisplayMode => (AudioPositionDisplayMode) PositionDisplayModeValue;
        
        /// <summary>
        /// Builds an instance where every field takes its initializer default except
        /// AutomaticCarView, which is off on platforms that require Bluetooth permission.
        /// </summary>
        internal static AudioSettings CreateDefault(IPlatformInfo platformInfo)
        {
            return new AudioSettings
            {
                AutomaticCarView = !platformInfo.RequiresBluetoothPermission
            };
        }

        /// <summary>
        /// Flips Remaining to Percent and Percent to Remaining; any other stored value throws
        /// ArgumentOutOfRangeException inside the write delegate before the field is assigned.
        /// </summary>
        public void TogglePositionDisplayMode()
        {
            this.Write(
                () =>
                {
                    switch (PositionDisplayMode)
                    {
                        case AudioPositionDisplayMode.Remaining:
                            PositionDisplayModeValue = (int)AudioPositionDisplayMode.Percent;
                            break;
                        case AudioPositionDisplayMode.Percent:
                            PositionDisplayModeValue = (int)AudioPositionDisplayMode.Remaining;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(PositionDisplayMode));
                    }
                }
            );
        }

        [DoNotNotify]
        public bool AutomaticCarView { get; set; } = DefaultAutomaticCarView;

        public void UpdateAutomaticCarView(bool state)
        {
            this.Write(
                () =>
                {
                    AutomaticCarView = state;
                }
            );
        }

        /// <summary>
        /// The current PlaybackSpeed is read before the write overwrites it, so analytics gets the
        /// old and new pair; PlaybackSpeedChanged follows the write. Both jump-time updaters below
        /// use the same three steps.
        /// </summary>
        public void UpdatePlaybackSpeed(float speed)
        {
            AnalyticsEvents.PlayerSettingChanged<float>.PublishOnChange(nameof(PlaybackSpeed), PlaybackSpeed, speed);

            this.Write(
                () =>
                {
                    PlaybackSpeed = speed;
                });
            
            AudioSettingsEvents.PlaybackSpeedChanged.Publish(speed);
        }

        public void UpdateJumpBackwardTime(int interval)
        {
            AnalyticsEvents.PlayerSettingChanged<int>.PublishOnChange(nameof(SkipTimeBack), SkipTimeBack, interval);

            this.Write(
                () =>
                {
                    SkipTimeBack = interval;
                });
            
            AudioSettingsEvents.JumpBackwardTimeChanged.Publish(interval);
        }

        public void UpdateJumpForwardTime(int interval)
        {
            AnalyticsEvents.PlayerSettingChanged<int>.PublishOnChange(nameof(SkipTimeForward), SkipTimeForward, interval);

            this.Write(
                () =>
                {
                    SkipTimeForward = interval;
                });
            
            AudioSettingsEvents.JumpForwardTimeChanged.Publish(interval);
        }

        /// <summary>
        /// Only whole seconds are stored, so (int)TotalSeconds drops fractions: 90.7 s is kept as
        /// 90. Unlike the speed and skip updaters, no AudioSettingsEvents event is published here.
        /// </summary>
        public void UpdateTimeToSleep(TimeSpan newValue)
        {
            AnalyticsEvents.PlayerSettingChanged<TimeSpan>.PublishOnChange(nameof(TimeToSleep), TimeToSleep, newValue);

            this.Write(
                () =>
                {
                    TimeToSleepValue = (int)newValue.TotalSeconds;
                }
            );
        }
        
        [DoNotNotify]
        public int PreferredViewValue { get; set; } = (int)DefaultPreferredView;

        public PreferredPlayerView PreferredView => (PreferredPlayerView) PreferredViewValue;

        public void UpdatePreferredView(PreferredPlayerView preferredView)
        {
            this.Write(() =>
            {
                PreferredViewValue = (int) preferredView;
            });
        }

        [DoNotNotify]
        public bool InformAboutTts { get; set; } = DefaultInformAboutTts;

        public void UpdateInformAboutTts(bool state)
        {
            this.Write(
                () =>
                {
                    InformAboutTts = state;
                }
            );
        }

        /// <summary>
        /// The enum views have no storage of their own, so a notification for their int field is
        /// raised again under the view's name, so that listeners of PositionDisplayMode or
        /// PreferredView are told as well.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(PositionDisplayModeValue):
                    RaisePropertyChanged(nameof(PositionDisplayMode));
                    break;
                case nameof(PreferredViewValue):
                    RaisePropertyChanged(nameof(PreferredView));
                    break;
            }
        }

        /// <summary>
        /// Copies speed and both skip intervals from the legacy DTO, but sets the sleep timer to
        /// its default instead of reading it from the DTO; the other fields keep their values.
        /// </summary>
        public void ImportLegacyData(AudioSettingsDto dto)
        {
            this.Write(
                () =>
                {
                    PlaybackSpeed = dto.PlaybackSpeed;
                    SkipTimeBack = dto.SkipTimeBack;
                    SkipTimeForward = dto.SkipTimeForward;
                    TimeToSleepValue = DefaultTimeToSleep;
                }
            );
        }

        /// <summary>
        /// Resolves IPlatformInfo from the IoC container before delegating, so the container must
        /// already be set up.
        /// </summary>
        public void RestoreDefault()
        {
            var platformInfo = IoCContainer.Instance.Resolve<IPlatformInfo>();
            RestoreDefault(platformInfo);
        }

        /// <summary>
        /// Resets every stored field to its constant except InformAboutTts, which is left as it is,
        /// and AutomaticCarView, which follows the platform as in CreateDefault.
        /// </summary>
        public void RestoreDefault(IPlatformInfo platformInfo) =>
            this.Write(
                () =>
                {
                    PlaybackSpeed = DefaultPlaybackSpeed;
                    SkipTimeBack = DefaultSkipTimeBack;
                    SkipTimeForward = DefaultSkipTimeForward;
                    TimeToSleepValue = DefaultTimeToSleep;
                    PositionDisplayModeValue = (int)DefaultPositionDisplayMode;
                    PreferredViewValue = (int)DefaultPreferredView;
                    AutomaticCarView = !platformInfo.RequiresBluetoothPermission;
                }
            );
    }
}
