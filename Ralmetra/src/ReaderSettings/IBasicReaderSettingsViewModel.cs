/*
 * Declares the main reader settings screen. It offers reader modes with a switch command, font
 * size steps, brightness and theme toggles, and the current margin, line spacing and text
 * alignment labels. Four list commands lead to detail lists, and NavigateToListViewStream
 * publishes the SettingsViewType to show, so a parent can switch views. OnAppearing and
 * OnDisappearing are lifecycle hooks.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Viewer.Font;
using Prism.Commands;

namespace Ralmetra.ReaderSettings
{
    public interface IBasicReaderSettingsViewModel : INotifyPropertyChanged
    {
        ICommand SwitchReaderModeCommand { get; }
        ObservableCollection<ReaderModeModel> ReaderModes { get; }
        /// <summary>
        /// The font size commands are Prism DelegateCommand rather than ICommand, so callers can
        /// raise CanExecuteChanged on them directly.
        /// </summary>
        DelegateCommand IncreaseFontSizeCommand { get; }
        DelegateCommand DecreaseFontSizeCommand { get; }
        ICommand NavigateToFontListCommand { get; }
        ICommand NavigateToMarginListCommand { get; }
        ICommand NavigateToLineSpacingListCommand { get; }
        ICommand NavigateToTextAlignmentListCommand { get; }
        IObservable<SettingsViewType> NavigateToListViewStream { get; }
        IReaderSettings Settings { get; }
        IViewerFontSettings FontSettings { get; }
        /// <summary>
        /// UseSystemBrightness and Brightness are settable, so bindings can write them back.
        /// </summary>
        bool UseSystemBrightness { get; set; }
        int Brightness { get; set; }
        bool CanIncreaseFontSize { get; }
        bool CanDecreaseFontSize { get; }
        string Margins { get; }
        string LineSpacing { get; }
        string TextAlignment { get; }
        void OnAppearing();

        void OnDisappearing();

        ICommand ToggleUseBrightnessCommand { get; }

        bool UseAppTheme { get; set; }
        ICommand ToggleUseAppThemeCommand { get; }
    }
}
