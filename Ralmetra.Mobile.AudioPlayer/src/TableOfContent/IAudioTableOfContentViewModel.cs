/*
 * View-model contract for the audio contents screen with chapter, bookmark and update tabs. Init
 * takes document and audio version ids plus whether an update is available. Chapter and bookmark
 * rows are read-only reactive lists, and commands cover playing from either, download control and
 * bookmark deletion. CurrentAudioIndex streams int indexes for the current file.
 */
using Ralmetra.Mobile.AudioPlayer.AudioUpdate;
using ReactiveUI;
using System;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.UI.ViewModel;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public interface IAudioTableOfContentViewModel : IRxViewModel
    {
        IVersionInfo Document { get; }
        IVersionInfo Audio { get; }
        AudioTocTab? CurrentTab { get; set; }
        IReadOnlyReactiveList<IAudioTocItemModel> TocItems { get; }
        IReadOnlyReactiveList<IBookmarkWrapper> BookmarkItems { get; }
        ICommand PlayFromChapterCommand { get; }
        ICommand PlayFromBookmarkCommand { get; }
        ICommand DownloadAllChaptersCommand { get; }
        ICommand StopDownloadCommand { get; }
        ICommand CloseCommand { get; }
        ICommand DeleteBookmarkCommand { get; }
        void Refresh();
        void Init(long documentVersionId, long audioVersionId, bool isUpdateAvailable);
        bool IsDownloadAllCommandInProgress { get; }
        bool IsUpdateAvailable { get; }
        /// <summary>
        /// IsLoadingUpdateDetails and CurrentTab are the only settable members here.
        /// </summary>
        bool IsLoadingUpdateDetails { get; set; }
        IObservable<int> CurrentAudioIndex { get; }
        IAudioUpdateTabViewModel AudioUpdateTabViewModel { get; }
    }
}
