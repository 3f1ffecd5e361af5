/*
 * View-model contract for the audio player screen. LoadContent takes a document id, a document
 * position and a flag forcing position restore. The rest exposes commands bound to player
 * controls, display state such as cover, playing, loading, download progress, jump periods and
 * sleep mode, and streams for download events. View is settable, so the view model holds a
 * reference back to its IPlayerView. Lifecycle hooks cover background transitions, parent
 * navigation and the download-all or cancel-all choices.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IPlayerViewModel : IRxViewModel
    {
        long? DocumentId { get; }
        IAudioListModel AudioList { get; }
        void LoadContent(long documentId, long documentPosition, bool forcePositionRestore);

        ICommand TogglePlayerStateCommand { get; }
        ICommand NextFileCommand { get; }
        ICommand PreviousFileCommand { get; }
        ICommand SeekStartedCommand { get; }
        ICommand SeekEndedCommand { get; }
        ICommand BackToPreviousPositionCommand { get; }
        ICommand FastRewindCommand { get; }
        ICommand FastForwardCommand { get; }
        ICommand JumpBackwardCommand { get; }
        ICommand JumpForwardCommand { get; }
        ICommand SwitchToReaderCommand { get; }
        ICommand ShowTableOfContentCommand { get; }
        ICommand AddBookmarkCommand { get; }
        ICommand ShowSettingsCommand { get; }
        ICommand DisableSleepModeCommand { get; }
        bool IsPlaying { get; }
        string CoverUrl { get; }
        bool HasCover { get; }
        IObservable<PlayerState> PlaybackStream { get; }
        ICommand CloseViewCommand { get;  }
        ICommand ClearJumpBackListCommand { get; }

        /// <summary>
        /// The only settable member here; the view assigns itself so the view model can call
        /// ShowJumpBackButton, HideJumpBack or NavigateToParent.
        /// </summary>
        IPlayerView View { get; set; }

        bool ContentDownloaded { get; }
        int DownloadProgress { get; }
        /// <summary>
        /// These periods are ints, while IPlaybackService jumps take a TimeSpan, so callers passing
        /// them on must turn them into a TimeSpan first.
        /// </summary>
        int JumpBackwardPeriod { get; }
        int JumpForwardPeriod { get; }
        void ClearState();
        void OnNavigateToParent();
        void OnAllDownloadsCanceled();
        void OnAllDowloadRequested();
        bool IsLoading { get; }
        void HideProgressDialog();
        IObservable<Unit> UserNotRequestedDownloadStream { get; }
        IObservable<Unit> DownloadStateChangedStream { get; }
        bool CanSwitchToReader { get; }
        /// <summary>
        /// Same signature as IRalmetraPlaybackService.IsInitializedWithAudio, taking the audio
        /// version to compare.
        /// </summary>
        bool IsInitializedWithAudio(IVersionInfo audio);
        void OnBackFromBackground();
        void OnEnterBackground();
        /// <summary>
        /// The flag comes with a DateTime limit, so one call sets both.
        /// </summary>
        void DontSyncAfterLoad(bool dontSyncAfterLoad, DateTime dontSyncValidUntil);
        TimeSpan TimeToSleep { get; }
        bool SleepModeEnabled { get;}
    }
}
