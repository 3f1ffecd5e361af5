/*
 * Application settings view model. It covers reader options (page animation, volume buttons, two
 * columns in landscape, hyphenation, position and chapter display modes) and audio display. It
 * also covers theme, country, automatic car view on Bluetooth, downloads on GSM and Kindle sync.
 * Most switchable settings pair a settable bool with a command that toggles it. Country and theme
 * sub-views are requested through a stream of SubSettingsViewKind.
 */
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.MainMenu.Settings
{
    public interface IAppSettingsViewModel
    {
        bool ReaderPageAnimation { get; set; }

        bool ReaderVolumeButtons { get; set; }

        ICommand SwitchPageAnimationSettingCommand { get; }

        ICommand SwitchVolumeButtonsSettingCommand { get; }

        ICommand ChangeCountryCommand { get; }

        string CurrentCountry { get; }

        bool CanChangeCountry { get; }

        IObservable<SubSettingsViewKind> SubSettingsViewRequestStream { get; }

        bool ReaderTwoColumnsInLandscape { get; set; }

        ICommand SwitchColumnNumbersInLandscapeCommand { get; }

        ICommand ChangePositionDisplayModeCommand { get; }

        IReaderSettings ReaderSettings { get; }

        ICommand ChangeChapterLeftDisplayModeCommand { get; }

        IAudioSettings AudioSettings { get; }

        ICommand ToggleAudioLeftToPlayDisplayModeCommand { get; }

        ICommand ToggleThemeCommand { get; }

        string Theme { get; }

        ICommand ToggleAutomaticCarViewCommand { get; }

        bool TurnCarModeWhenBtDetected { get; set; }

        bool ReaderUseHyphenation { get; set; }

        ICommand SwitchHyphenationCommand { get; }
        
        bool AllowDownloadOnGsm { get; set; }
        ICommand ToggleAllowDownloadOnGsmCommand { get; }

        bool KindleSyncEnabled { get; set; }
        
        /// <summary>
        /// CanToggleKindleSync is settable, unlike the get-only CanChangeCountry and
        /// CanShowKindleSyncEnabled.
        /// </summary>
        bool CanToggleKindleSync { get; set; }
        
        ICommand ToggleKindleSyncEnabledCommand { get; }

        bool CanShowKindleSyncEnabled { get; }

        void Clear();
    }
}
