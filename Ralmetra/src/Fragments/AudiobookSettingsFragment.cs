/*
 * Shows the audiobook playback settings (skip times, playback speed, download over Wi-Fi, sleep
 * mode) as sliders and toggles bound to the shared Config.Instance.AudioSettings object. OnCreate
 * resolves the view model and services and listens for the sleep timer stopping. OnViewCreated
 * fills the controls from the config and only then attaches change handlers, so the initial values
 * are not written back. Each handler writes its value straight into the live config. Speed and
 * sleep changes also notify the controller at once, and GetChanges sends one more notification if
 * anything differs from the snapshot taken at load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.OS;
using Ralmetra.Activities.Audio;
using Ralmetra.Controls;
using Ralmetra.Mobile.AudioPlayer.SleepMode;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Fragments
{

    public class AudiobookSettingsFragment : RxBaseFragment<IAudiobookSettingsViewModel>, ISaveSettings
    {
        /// <summary>
        /// Skip times shown with suffix "s"; slider positions 1 to 6 map to index position minus
        /// one, so position 3 gives 30.
        /// </summary>
        private readonly List<int> _skipValues = new List<int> { 5, 10, 30, 60, 120, 300 };
        /// <summary>
        /// Eight speeds for slider positions 1 to 8; position 6 gives 1.2.
        /// </summary>
        private readonly List<double> _speedValues = new List<double> { 0.5, 0.8, 0.9, 1, 1.1, 1.2, 1.5, 2 };
        /// <summary>
        /// Seven sleep durations for slider positions 1 to 7; position 4 gives 30 minutes.
        /// </summary>
        private readonly List<TimeSpan> _sleepValues = new List<TimeSpan> { TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes( 20 ), TimeSpan.FromMinutes( 30 ), TimeSpan.FromMinutes( 45 ), TimeSpan.FromMinutes( 60 ), TimeSpan.FromMinutes( 90 ) };
        /// <summary>
        /// Copy of the settings as they were when the view loaded, compared against the live config
        /// in GetChanges.
        /// </summary>
        private IAudioConfig _initConfig;
        private IAudiobookSettingsNotificationController _settingsNotificationController;
        private IScheduleProvider _scheduleProvider;
        private IAudiobookSettingsNotificationService _audiobookSettingsService;
        /// <summary>
        /// Each of these properties looks the control up on every access and yields null while the
        /// fragment has no view.
        /// </summary>
        private global::Android.Widget.ToggleButton SleepModeSwtich => View?.FindViewById<global::Android.Widget.ToggleButton>(Resource.Id.sleeo_mode_switch);
        private SliderSettings SleepModeSlider => View?.FindViewById<SliderSettings>(Resource.Id.sleep_mode_slider);
        private global::Android.Widget.ToggleButton DownloadWhenWifi => View?.FindViewById<global::Android.Widget.ToggleButton>(Resource.Id.download_when_wifi);
        private SliderSettings AudioSpeed => View?.FindViewById<SliderSettings>(Resource.Id.audio_speed_settings);
        private SliderSettings SkipBack => View?.FindViewById<SliderSettings>(Resource.Id.skip_back_time_settings);
        private SliderSettings SkipForward => View?.FindViewById<SliderSettings>(Resource.Id.skip_forward_time_settings);
        private Helpers.CustomTextView SettingsSleepModeSwitchCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.sleep_mode_switch_caption);
        private Helpers.CustomTextView SettingsSleepModeSliderCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.sleep_mode_slider_caption);
        private Helpers.CustomTextView PlaybackOptionsTextViewCapation => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.playback_options_caption);
        private Helpers.CustomTextView SettingsTimeSkipForwardCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.skip_forward_time_settings_caption);
        private Helpers.CustomTextView SettingsTimeSkipBackCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.skip_back_time_settings_caption);
        private Helpers.CustomTextView SettingsPlaybackSpeedCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.audio_speed_settings_caption);
        private Helpers.CustomTextView SettingsDownloadWhenWifiCaption => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.download_when_wifi_caption);
        private Helpers.CustomTextView SleepModeTextViewCapation => View?.FindViewById<Helpers.CustomTextView>(Resource.Id.sleep_mode_caption);

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ViewModel = IoCContainer.Instance.Resolve<IAudiobookSettingsViewModel>();
            _settingsNotificationController = IoCContainer.Instance.Resolve<IAudiobookSettingsNotificationController>();
            _scheduleProvider = IoCContainer.Instance.Resolve<IScheduleProvider>();
            _audiobookSettingsService = IoCContainer.Instance.Resolve<IAudiobookSettingsNotificationService>();

            // Only Stopped states pass the filter, and the handler runs on the UI scheduler
            // because it changes a view.
            _audiobookSettingsService.AudioSleepModeStatus.Where( s => s == SleepModeState.Stopped ).ObserveOn( _scheduleProvider.UiScheduler ).Subscribe(_ => OnAudioSleepModeStoppped() );
        }

        private void OnAudioSleepModeStoppped()
        {
            // The notification can arrive when no view exists, and the lookup then returns null.
            if ( SleepModeSwtich != null )
            {
                // Once RegisterEvents has run, unchecking fires CheckedChange, which stores
                // SleepModeEnabled as false and notifies the controller.
                SleepModeSwtich.Checked = false;
            }
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_audiobook_settings, container, false);
        }

        public override void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            LoadData();
            RegisterEvents();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Captions are assigned on every resume, so they take whatever StringResources returns
            // at that moment.
            PlaybackOptionsTextViewCapation.Text = StringResources.PlaybackOptions;
            SleepModeTextViewCapation.Text = StringResources.SleepMode;
            SettingsTimeSkipForwardCaption.Text = StringResources.SettingsTimeSkipForward;
            SettingsTimeSkipBackCaption.Text = StringResources.SettingsTimeSkipBack;
            SettingsPlaybackSpeedCaption.Text = StringResources.SettingsPlaybackSpeed;
            SettingsDownloadWhenWifiCaption.Text = StringResources.SettingsDownloadWhenWifi;
            SettingsSleepModeSwitchCaption.Text = StringResources.ActivateSleepMode;
            SettingsSleepModeSliderCaption.Text = StringResources.ActivateSleepModeAfter;
        }

        private void LoadData()
        {
            var settings = Config.Instance.AudioSettings;
            // The clone keeps later edits to the live object out of the snapshot; the as cast
            // gives null if Clone returns another type.
            _initConfig = settings.Clone() as IAudioConfig;

            SkipForward.Setup(1, 6, 1, CalculateSkipValue, "s");
            // A stored value missing from the list makes IndexOf return -1, giving 0, below the
            // range set by Setup.
            SkipForward.Value = _skipValues.IndexOf(settings.SkipTimeForward) + 1;

            SkipBack.Setup(1, 6, 1, CalculateSkipValue, "s");
            SkipBack.Value = _skipValues.IndexOf(settings.SkipTimeBack) + 1;

            AudioSpeed.Setup(1, 8, 1, CalculateSpeedValue, "x");
            // Speeds are matched within 0.001 because the config holds a float, and 1.1f is not
            // exactly 1.1. The count of entries before the match is the index: for 1.2 it is 5, so
            // the slider gets 6. With no match the count is 8 and the slider gets 9.
            var value = _speedValues.TakeWhile(speedValue => Math.Abs(speedValue - settings.PlaybackSpeed) >= 0.001).Count();
            AudioSpeed.Value = value + 1;


            DownloadWhenWifi.Checked = settings.DownloadWhenWifi;

            SleepModeSlider.Setup(1, 7, 1, CalculateSleepValue, "m");
            SleepModeSlider.Value = _sleepValues.IndexOf(settings.TimeToSleep) + 1;

            // No handler is attached yet, so this assignment does not write back or notify.
            SleepModeSwtich.Checked = settings.SleepModeEnabled;
        }

        private void RegisterEvents()
        {
            SkipForward.ValueChanged += (sender, e) =>
            {
                // Skip values are whole numbers, so the cast to int loses nothing.
                Config.Instance.AudioSettings.SkipTimeForward = (int)CalculateSkipValue(e.Value);
            };

            SkipBack.ValueChanged += (sender, e) =>
            {
                Config.Instance.AudioSettings.SkipTimeBack = (int)CalculateSkipValue(e.Value);
            };

            AudioSpeed.ValueChanged += (sender, e) =>
            {
                Config.Instance.AudioSettings.PlaybackSpeed = (float)CalculateSpeedValue(e.Value);
                // Speed changes are pushed immediately. Skip and Wi-Fi changes only update the
                // config until GetChanges runs.
                _settingsNotificationController.NotifyAudioSettingsChanged(new Ralmetra.Mobile.Shared.AudioConfigWrapper(Config.Instance.AudioSettings));
            };

            DownloadWhenWifi.CheckedChange += (sender, e) =>
            {
                Config.Instance.AudioSettings.DownloadWhenWifi = e.IsChecked;
            };

            SleepModeSlider.ValueChanged += (sender, e) =>
            {
                // The slider position becomes minutes and then a TimeSpan again, for example
                // position 7 gives 90 minutes.
                Config.Instance.AudioSettings.TimeToSleep = TimeSpan.FromMinutes(CalculateSleepValue(e.Value));
                _settingsNotificationController.NotifyAudioSettingsChanged(new AudioConfigWrapper(Config.Instance.AudioSettings));
            };

            SleepModeSwtich.CheckedChange += (sender, e) =>
            {
                Config.Instance.AudioSettings.SleepModeEnabled = e.IsChecked;
                _settingsNotificationController.NotifyAudioSettingsChanged(new AudioConfigWrapper(Config.Instance.AudioSettings));
            };

        }

        public void SetAudioLocation(string path)
        {
            Config.Instance.AudioSettings.AudioDirectory = path;
        }

        /// <summary>
        /// Sends one notification carrying the whole current config when it differs from the load
        /// snapshot. It returns null in every case.
        /// </summary>
        public global::Android.Content.Intent GetChanges()
        {
            if (!_initConfig.Equals(Config.Instance.AudioSettings))
            {
                _settingsNotificationController.NotifyAudioSettingsChanged(new AudioConfigWrapper(Config.Instance.AudioSettings));
            }

            return null;
        }

        /// <summary>
        /// Turns a 1-based slider position into a list entry, dropping any fraction; position 6
        /// gives 300. A position outside 1 to 6 makes the list indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        double CalculateSkipValue( double value )
        {
            return _skipValues[(int) value - 1];
        }

        double CalculateSpeedValue(double value)
        {
            return _speedValues[(int)value - 1];
        }

        double CalculateSleepValue(double value)
        {
            // Returns minutes as a double so the slider can display it with the "m" suffix.
            return _sleepValues[(int)value - 1].TotalMinutes;
        }
    }
}
