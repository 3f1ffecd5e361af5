/*
 * Hosts the audio settings panel on the player settings screen and binds it to the settings view
 * model. OnCreateView fills the panel from the current settings and sleep mode state, keeps the
 * sleep mode timer text and switch in step with view model changes, and turns each row tap into a
 * published UI event. Subscriptions live in one composite that is cleared when the view is
 * destroyed, and UpdateAppTheme forwards theme changes to the panel.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Android.Graphics;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player.Settings;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms.Platform.Android;

using LEvents = Ralmetra.Core.Utils.Client.EventsHub;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Player;

namespace Ralmetra.Droid.Player.Settings
{
	public class MainAudioSettingsFragment : Fragment
	{
		private readonly IPlayerSettingsViewModel _settingsViewModel;
		private Option<AudioSettingsComponent> _audioSettingsComponent;
		private readonly CompositeDisposable _uiSubscriptions = new CompositeDisposable();

		private const int AnimationDuration = 200;

		public MainAudioSettingsFragment(IPlayerSettingsViewModel settingsViewModel)
		{
			_settingsViewModel = settingsViewModel;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_audio_settings, container, false);
			// If the layout has no component with this id, the Option is None and none of the
			// wiring below runs.
			_audioSettingsComponent = view.SomeNotNull()
				.Map(l => l.FindViewById<AudioSettingsComponent>(Resource.Id.acAudioSettings));

			_audioSettingsComponent.MatchSome(audioSettingsComponent =>
			{
				audioSettingsComponent.SetPlaybackSpeedLabel(_settingsViewModel.Settings.PlaybackSpeed);
				audioSettingsComponent.SetJumpForwardLabel(_settingsViewModel.Settings.SkipTimeForward);
				audioSettingsComponent.SetJumpBackwardLabel(_settingsViewModel.Settings.SkipTimeBack);
				audioSettingsComponent.SetSleepModeLabel(_settingsViewModel.SleepModeState.TimeLeft);
				audioSettingsComponent.SetSleepModeSwitchState(_settingsViewModel.SleepModeState.IsSleepModeActive);
				// The panel's switch runs this command on tap, and the observer below then sets
				// the switch to whatever IsSleepModeActive becomes.
				audioSettingsComponent.SetSwitchCommand(_settingsViewModel.SleepModeState.ToggleActiveStateCommand);

				// The initial values are set just above. These subscriptions refresh the label and
				// the switch from the view model whenever TimeLeft or IsSleepModeActive changes.
				_settingsViewModel.SleepModeState.ObserveForChange(vm => vm.TimeLeft, true)
					.ObserveOnUI().Subscribe(_ =>
					{
					    audioSettingsComponent.SetSleepModeLabel(_settingsViewModel.SleepModeState.TimeLeft);
					}).DisposeWith(_uiSubscriptions);
				_settingsViewModel.SleepModeState.ObserveForChange(vm => vm.IsSleepModeActive, true)
					.ObserveOnUI().Subscribe(_ =>
					{
					    audioSettingsComponent.SetSleepModeSwitchState(
					        _settingsViewModel.SleepModeState.IsSleepModeActive);
					}).DisposeWith(_uiSubscriptions);

				// Row taps only publish an event here; any response to the tap happens in whatever
				// listens for these events.
				audioSettingsComponent.PlaybackSpeedLayoutClickedStream.Subscribe(_ =>
				{
					LEvents.Publish(PlaybackSettingUiEvent.PlaybackSpeedTapped);
				}).DisposeWith(_uiSubscriptions);
				audioSettingsComponent.JumpBackwardSpeedLayoutClickedStream.Subscribe(_ =>
				{
					LEvents.Publish(PlaybackSettingUiEvent.JumpBackwardTapped);
				}).DisposeWith(_uiSubscriptions);
				audioSettingsComponent.JumpForwardSpeedLayoutClickedStream.Subscribe(_ =>
				{
					LEvents.Publish(PlaybackSettingUiEvent.JumpForwardTapped);
				}).DisposeWith(_uiSubscriptions);
				audioSettingsComponent.SleepModeLayoutClickedStream.Subscribe(_ =>
				{
					LEvents.Publish(PlaybackSettingUiEvent.SleepModeValueTapped);
				}).DisposeWith(_uiSubscriptions);
			});
			return view;
		}

        public override void OnDestroyView()
		{
			// Clear disposes every subscription made in OnCreateView but keeps the composite
			// usable, so a recreated view starts fresh without doubled callbacks.
			_uiSubscriptions.Clear();
			base.OnDestroyView();
		}

		public void UpdateAppTheme()
		{
			_audioSettingsComponent.MatchSome(component => { component.UpdateAppTheme(); });
		}

        public override global::Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
			Fragment parent = ParentFragment;

			if (parent != null && parent.IsRemoving)
			{
				return new global::Android.Views.Animations.AlphaAnimation(1.0f, 0.0f)
				{
					Duration = AnimationDuration,
				};
			}

			return base.OnCreateAnimation(transit, enter, nextAnim);
        }
    }
}
