/*
 * Declares a downloadable chapter entry that wraps an IAudioChapter and adds a title, file info, a
 * played state and download state. Download outcomes reach it through OnFileRemoved,
 * OnDownloadError and UpdateState. Any error is exposed as an Option, with OnErrorHandled as the
 * matching call. Separate commands cover selecting the chapter and acting on its state.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Shelf.Publication;
using Optional;

namespace Ralmetra.Player.Toc
{
    public interface IAudioChapterModel : IDownloadableModel, INotifyPropertyChanged,
        IDownloadableModelActions
    {
        IAudioChapter AudioChapter
        {
            get;
        }

        string FileInfo
        {
            get;
        }

        void OnFileRemoved();
        void OnDownloadError(AudioDownloadError downloadError);
        void UpdateState(DownloadableModelState state);
        bool ShowContextView { get; }
        /// <summary>
        /// IsPlayed is the only settable property declared here, so callers can mark a chapter
        /// played directly.
        /// </summary>
        bool IsPlayed { get; set; }
        public Option<AudioDownloadError> Error { get; }
        public void OnErrorHandled();
        ICommand ChapterSelectedCommand { get; }
        ICommand ChapterStateActionCommand { get; }
        string Title { get; }
    }
}
