/*
 * View model for one audio chapter. It holds the download state, any download error and the
 * IsPlayed flag, and exposes display properties derived from them. Its two commands publish events
 * carrying the chapter's local id, which the list model receives and acts on. All state changes go
 * through the State setter, which also notifies the properties that depend on it.
 */
using System;
using System.Windows.Input;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Audio.Models;
using static Ralmetra.Events.Player.AudioChaptersViewEvents;

namespace Ralmetra.Player.Toc
{
    public class AudioChapterModel : BindableBase, IAudioChapterModel
    {
        /// <summary>
        /// Applied twice to turn bytes into megabytes.
        /// </summary>
        private const float SizeConversionDelimiter = 1024.0f;
        private DownloadableModelState _state;
        private bool _isPlayed;

        public IAudioChapter AudioChapter { get; }
        /// <summary>
        /// Set by OnDownloadError and cleared by OnErrorHandled. The list model checks it before
        /// starting a download, and no change notification is raised for it.
        /// </summary>
        public Option<AudioDownloadError> Error { get; private set; } = Option.None<AudioDownloadError>();

        public AudioChapterModel(IAudioChapter audioChapter, DownloadableModelState state)
        {
            AudioChapter = audioChapter ?? throw new ArgumentNullException(nameof(audioChapter));
            State = state;
            Title = audioChapter.Title;
            Index = audioChapter.FileIndex;
            ChapterSelectedCommand = new DelegateCommand(OnChapterSelected);
            ChapterStateActionCommand = new DelegateCommand(OnChapterStateAction);
        }

        private void OnChapterSelected()
        {
            ChapterSelected.Publish(AudioChapter.LocalId);
        }

        private void OnChapterStateAction()
        {
            ChapterStateActionRequested.Publish(AudioChapter.LocalId, State);
        }

        /// <summary>
        /// SetProperty returns false when the value is unchanged, so the dependent properties are
        /// notified only on a real change.
        /// </summary>
        public DownloadableModelState State
        {
            get => _state;
            set
            {
                if (!SetProperty(ref _state, value))
                {
                    return;
                }
                RaisePropertyChanged(nameof(ShowDownloadProgress));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(ShowContextView));
                RaisePropertyChanged(nameof(FileInfo));
            }
        }
        public bool HasError => State == DownloadableModelState.Error;
        /// <summary>
        /// Includes Error so the progress view stays visible after a failure.
        /// </summary>
        public bool ShowDownloadProgress => State == DownloadableModelState.AddedToDownloadQueue || State == DownloadableModelState.Progress || State == DownloadableModelState.Error;
        /// <summary>
        /// Read from the chapter on each access. The State setter raises no notification for it.
        /// </summary>
        public int DownloadProgress => AudioChapter.DownloadProgress;

        public void OnAddedToDownloadQueue()
        {
            State = DownloadableModelState.AddedToDownloadQueue;
        }

        /// <summary>
        /// Partial progress from 1 to 99 keeps Progress (45 gives Progress). A value of 0 or 100
        /// gives NotPresent.
        /// </summary>
        public void OnRemovedFromDownloadQueue()
        {
            State = AudioChapter.DownloadProgress is > 0 and < 100
                ? DownloadableModelState.Progress
                : DownloadableModelState.NotPresent;
        }

        public void OnDownloadFinished()
        {
            State = DownloadableModelState.Done;
        }

        public string Title { get; }
        public string FileInfo => DetermineFileInfo();

        public void OnFileRemoved()
        {
            State = DownloadableModelState.NotPresent;
        }

        /// <summary>
        /// Sets State before Error, so bindings notified by State see the old Error value.
        /// </summary>
        public void OnDownloadError(AudioDownloadError downloadError)
        {
            if (downloadError == null) throw new ArgumentNullException(nameof(downloadError));
            State = DownloadableModelState.Error;
            Error = downloadError.SomeNotNull();
        }

        public void UpdateState(DownloadableModelState state)
        {
            State = state;
        }

        public int Index { get; }
        public bool ShowContextView => State == DownloadableModelState.Done || State == DownloadableModelState.Progress;

        public bool IsPlayed
        {
            get => _isPlayed;
            set => SetProperty(ref _isPlayed, value);
        }

        /// <summary>
        /// Before Done, the size is shown: 5242880 bytes is 5 MB, shown as "5 M". At Done, the
        /// duration is shown: 3725 seconds gives "01:02:05".
        /// </summary>
        private string DetermineFileInfo()
        {
            return State != DownloadableModelState.Done ? $"{SizeInMb(AudioChapter.Size)} M" : FileDuration(AudioChapter.TotalSeconds);
        }

        private string FileDuration(int seconds)
        {
            return TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss");
        }

        private double SizeInMb(long audioChapterSize)
        {
            return Math.Round(audioChapterSize / SizeConversionDelimiter / SizeConversionDelimiter, 1);
        }

        /// <summary>
        /// Clears the error first, then applies the same progress rule as
        /// OnRemovedFromDownloadQueue.
        /// </summary>
        public void OnErrorHandled()
        {
            Error = Option.None<AudioDownloadError>();
            State = AudioChapter.DownloadProgress is > 0 and < 100
                ? DownloadableModelState.Progress
                : DownloadableModelState.NotPresent;
        }

        public ICommand ChapterSelectedCommand { get; }
        public ICommand ChapterStateActionCommand { get; }
    }
}
