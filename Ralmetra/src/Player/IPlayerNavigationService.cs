/*
 * Declares asynchronous navigation between the player settings and its sub-menus. NavigateBack
 * reports a bool, and CanGoBack can be observed through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Ralmetra.Player
{
    public interface IPlayerNavigationService : INotifyPropertyChanged
    {
        bool CanGoBack { get; }
        Task ShowSettings();
        Task HideSettings();
        Task ShowSettingsSubMenu();
        Task<bool> NavigateBack();
        Task CloseSubMenu();
        Task ShowPlaybackSpeedSubMenu();
        Task ShowSleepModeSubMenu();
    }
}
