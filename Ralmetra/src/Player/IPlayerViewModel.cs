/*
 * Declares the bindable surface of the player screen. It groups commands for closing, stepping
 * chapters, seeking, jumping, toggling playback, bookmarks, settings, downloads and switching to
 * the reader. It also exposes read-only state such as the current file, the cover and background
 * URLs, download progress and sleep-mode state. Through the Prism INavigationAware,
 * INavigatedAware, IInitialize and IDestructible interfaces and app-state awareness, the view
 * model takes part in page navigation, initialisation and teardown.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Player.Toc;
using Ralmetra.ViewModels;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Player
{
    public interface IPlayerViewModel : IViewModelBase, INotifyPropertyChanged, INavigationAware,
        INavigatedAware, IInitialize, IDestructible, IAppStateAwareViewModel
    {
        ICommand CloseViewCommand
        {
            get;
        }

        ICommand NextChapterCommand
        {
            get;
        }

        ICommand PreviousChapterCommand
        {
            get;
        }

        IAudioFileModel CurrentAudioFile
        {
            get;
        }

        string CoverUrl
        {
            get;
        }

        string BackgroundUrl
        {
            get;
        }

        /// <summary>
        /// Seeking is split into a start command and an end command rather than a single seek
        /// command.
        /// </summary>
        ICommand SeekStartedCommand
        {
            get;
        }

        ICommand SeekEndedCommand
        {
            get;
        }

        ICommand JumpBackwardCommand
        {
            get;
        }

        ICommand JumpForwardCommand
        {
            get;
        }

        IAudioSettings AudioSettings
        {
            get;
        }

        ICommand TogglePlayerStateCommand
        {
            get;
        }

        bool IsPlaying
        {
            get;
        }

        bool IsShowingJumpBackButton
        {
            get;
        }

        ICommand BackToPreviousPositionCommand
        {
            get;
        }

        bool CanJumpBack
        {
            get;
        }

        ICommand ClearJumpBackListCommand
        {
            get;
        }

        bool CanShowSwitchToReader
        {
            get;
        }

        ICommand SwitchToReaderCommand
        {
            get;
        }

        ICommand ShowTableOfContentCommand
        {
            get;
        }

        ICommand ToggleBookmarkCommand
        {
            get;
        }

        ICommand ShowSettingsCommand
        {
            get;
        }

        ICommand ToggleDownloadButtonCommand
        {
            get;
        }

        /// <summary>
        /// The Toc view model is an Option, so bindings and callers must handle a player that has
        /// none.
        /// </summary>
        Option<IPlayerTocViewModel> PlayerTocViewModel
        {
            get;
        }

        bool IsSample
        {
            get;
        }

        ICommand NavigateBackCommand
        {
            get;
        }

        int DownloadProgress
        {
            get;
        }

        bool ShowToc
        {
            get;
        }

        void CloseViewWithoutSync();
        void NavigateToEbook(bool handlingError);

        ISleepModeStateModel SleepModeState { get; }
        PlayerViewState PlayerViewState { get; }
        string VoiceOverChapterTitle { get; }
        ICommand TogglePositionDisplayModeCommand { get; }
        ICommand ChangeDisplayViewTypeCommand { get; }
        string AudiobookTitle { get; }
        int LeftToPlay { get; }
        bool IsCarViewShown { get; }
    }
}
