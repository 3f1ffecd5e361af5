/*
 * Declares the reader settings container, which holds a SettingsViewType for the current view and
 * both child view models. It also exposes the settings, a close command, a GoBack step and
 * appearance hooks.
 */
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.ReaderSettings
{
    public interface IReaderSettingsViewModel
    {
        SettingsViewType SettingsView { get; }
        IBasicReaderSettingsViewModel MainReaderSettingsViewModel { get; }
        ISettingsListViewModel SettingsListViewModel { get; }
        IReaderSettings Settings { get; }
        ICommand CloseCommand { get; }

        void GoBack();
        void OnAppearing();

        void OnDisappearing();
    }
}
