/*
 * SubSettingsViewKind names the two settings sub-views, Country and Theme. The main settings model
 * holds the settings, country and theme child models, a title, a back command and a ViewIndex for
 * the shown view.
 */
using System.Windows.Input;
using Ralmetra.MainMenu.Settings;

namespace Ralmetra.MainMenu.Settings
{
    public enum SubSettingsViewKind
    {
        Country,
        Theme
    }

    public interface IMainSettingsViewModel
    {
        string Title { get; }

        IAppSettingsViewModel SettingsViewModel { get; }

        IChangeCountryViewModel ChangeCountryViewModel { get; }

        IChangeThemeViewModel ChangeThemeViewModel { get; }

        ICommand NavigateBackCommand { get; }
        
        int ViewIndex { get; }
    }
}
