/*
 * Declares the player settings screen, which exposes the audio settings, the sleep-mode state and
 * an optional current sub-menu, together with the Prism navigation and lifecycle interfaces and
 * IDisposable. CurrentSubMenu is an Option, so having no sub-menu is a valid state.
 */
using System.ComponentModel;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.ViewModels;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Player.Settings
{
    public interface IPlayerSettingsViewModel : IViewModelBase, INotifyPropertyChanged, INavigationAware,
        INavigatedAware, IInitialize, IDestructible, IDisposable
    {
        IAudioSettings Settings
        {
            get;
        }

        Option<ISubMenuViewModel> CurrentSubMenu
        {
            get;
        }

        public ISleepModeStateModel SleepModeState { get; }
    }
}
