/*
 * Inflates the submenu layout, finds the submenu component inside it, and fills it with the title
 * and options of the view model's current submenu. Back-button taps and newly selected options are
 * forwarded from the component as published events, and both subscriptions end with
 * UiSubscriptions. UpdateAppTheme reaches the component only while it is held, which runs from
 * OnCreateView until OnDestroy clears it.
 */
using System;
using Android.OS;
using Android.Views;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Player;
using Ralmetra.Player.Settings;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Player.Settings
{
    public class SubMenuSettingsFragment : BaseSubMenuFragment
    {
        private readonly IPlayerSettingsViewModel _viewModel;

        private Option<SubMenuSettingsComponent> _subMenuSettingsComponent;

        public SubMenuSettingsFragment(
            IPlayerSettingsViewModel viewModel
        )
        {
            _viewModel = viewModel;
        }
        
         /// <summary>
         /// Does nothing before OnCreateView has stored the component or after OnDestroy has
         /// cleared it.
         /// </summary>
         public override void UpdateAppTheme() {
             _subMenuSettingsComponent.MatchSome(component => { component.UpdateAppTheme();} );
         }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Not attached to the container; the fragment machinery adds the returned view itself.
            var view = inflater.Inflate(Resource.Layout.player_settings_sub_menu_view, container, attachToRoot: false);
            
            _subMenuSettingsComponent = view
                .SomeNotNull()
                .Map(l => l.FindViewById<SubMenuSettingsComponent>(Resource.Id.sub_menu_component));
            

            _subMenuSettingsComponent.MatchSome(subMenuComponent =>
            {
                // The title and options are set only when the view model has a current submenu;
                // otherwise the list stays empty.
                _viewModel
                    .CurrentSubMenu
                    .Map(m => (IListSubMenuViewModel) m)
                    .MatchSome(menu =>
                    {
                        subMenuComponent.SetMenuTitle(menu.Title);
                        subMenuComponent.SetMenuOptions(menu.PossibleValues);
                    });
                // Both subscriptions are disposed with UiSubscriptions, so they end along with the
                // fragment's UI lifetime.
                subMenuComponent.BackButtonClickedStream.Subscribe(_ =>
                {
                    EventsHub.Publish(PlaybackSettingUiEvent.BackButtonTapped);
                }).DisposeWith(UiSubscriptions);
                
                // Only a tap on a different row is reported by the adapter, so re-tapping the
                // selected option publishes no event.
                subMenuComponent.SelectedOptionChangedStream.Subscribe(SubMenuEvents.ItemSelected.Publish).DisposeWith(UiSubscriptions);
            });
            
            return view;
        }
        
        public override void OnDestroy()
        {
            // Cleared so that a theme update arriving after destruction does not touch the
            // released component.
            _subMenuSettingsComponent = Option.None<SubMenuSettingsComponent>();
            base.OnDestroy();
        }

    }
}
