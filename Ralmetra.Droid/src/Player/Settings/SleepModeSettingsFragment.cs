/*
 * The sleep-mode sub-menu page. It hosts the sleep mode component and feeds it the countdown
 * command and current time from the settings view model's current sub-menu. Back button taps are
 * republished as a BackButtonTapped event.
 */
using Android.OS;
using Android.Views;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Player;
using Ralmetra.Player.Settings;
using Optional;
using System;
using System.Reactive;

namespace Ralmetra.Droid.Player.Settings
{
    public class SleepModeSettingsFragment : BaseSubMenuFragment
    {
        private readonly IPlayerSettingsViewModel _viewModel;
        private Option<SleepModeSettingsComponent> _sleepModeSettingsComponent;

        public SleepModeSettingsFragment(IPlayerSettingsViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        /// <summary>
        /// Does nothing if the view has not been created or the component was not found in it.
        /// </summary>
        public override void UpdateAppTheme()
        {
            _sleepModeSettingsComponent.MatchSome(component => component.UpdateAppTheme());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_sleep_mode_settings, container, false);
            _sleepModeSettingsComponent = view.SomeNotNull().Map(l => l.FindViewById<SleepModeSettingsComponent>(Resource.Id.sleep_mode_component));
            _sleepModeSettingsComponent.MatchSome(component =>
            {
                // The current sub-menu is cast to the sleep mode view model, so a sub-menu of
                // another type throws an InvalidCastException. When there is no current sub-menu,
                // neither the command nor the time is set.
                _viewModel.CurrentSubMenu.Map(m => (ISleepModeSubMenuViewModel)m).MatchSome(vm =>
                {
                    component.SetStartCountdownCommand(vm.StartCountdownCommand);
                    component.SetTimeValue(vm.TimeToSleep);
                });

                // The subscription is added to UiSubscriptions instead of being kept here, so its
                // lifetime follows that collection.
                component.BackButtonClickedStream.Subscribe(_ =>
                {
                    EventsHub.Publish(PlaybackSettingUiEvent.BackButtonTapped);
                }).DisposeWith(UiSubscriptions);
            });

            return view;
        }
    }
}
