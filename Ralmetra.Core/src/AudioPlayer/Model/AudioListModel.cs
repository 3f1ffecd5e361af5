/*
 * Holds one audio book's file list, its display metadata and the current file. Assigning
 * AudioFiles copies the list and selects its first entry. Next and previous files are found by
 * comparing each file's Number with the current one. The current file changes only through
 * ChangeAudioFile or a new list, since its setter is private.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.UI.Model;

namespace Ralmetra.Core.AudioPlayer.Model
{
    public class AudioListModel : BaseModel, IAudioListModel
    {
        private ObservableCollection<IAudioFileModel> _audioFiles;
        private IAudioFileModel _currentAudioFile;
        private string _title;
        private string _coverUrl;
        private bool _hasCover;
        private string _author;

        public AudioListModel(long id, long audioId, IAudioDecoderService decoderService)
        {
            DecoderService = decoderService;
            Id = id;
            AudioId = audioId;
        }

        public IEnumerable<IAudioFileModel> AudioFiles
        {
            get { return _audioFiles; }
            set
            {
                if (value != null)
                {
                    // The input is copied into a new collection, so later changes to the caller's
                    // sequence are not seen.
                    _audioFiles = new ObservableCollection<IAudioFileModel>(value);
                    if (_audioFiles.Any())
                    {
                        CurrentAudioFile = _audioFiles[0];
                    }
                }
                else
                {
                    // A null list becomes empty, and CurrentAudioFile keeps its previous value.
                    _audioFiles = new ObservableCollection<IAudioFileModel>(Enumerable.Empty<IAudioFileModel>());
                }
                this.RaisePropertyChanged(nameof(AudioFiles));
            }
        }

        public IAudioFileModel CurrentAudioFile
        {
            get { return _currentAudioFile; }
            private set
            {
                _currentAudioFile = value;
                this.RaisePropertyChanged(nameof(CurrentAudioFile));
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        public string CoverUrl
        {
            get { return _coverUrl; }
            set
            {
                _coverUrl = value;
                this.RaisePropertyChanged(nameof(CoverUrl));
            }
        }
        public bool HasCover
        {
            get { return _hasCover; }
            set
            {
                _hasCover = value;
                this.RaisePropertyChanged(nameof(HasCover));
            }
        }
        public long Id { get; }
        public long AudioId { get; }

        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                this.RaisePropertyChanged(nameof(Author));
            }
        }

        public bool HasNextFile()
        {
            var nextFile = GetNextFile();
            return nextFile != null;
        }

        public IAudioFileModel GetNextFile()
        {
            // Assumes the files are in ascending Number order and CurrentAudioFile is set. For
            // numbers 1, 2, 3 with current 2, this returns 3; with current 3 it returns null.
            return AudioFiles.SkipWhile(x => x.Number <= CurrentAudioFile.Number).FirstOrDefault();
        }

        public bool HasPreviousFile()
        {
            var nextFile = GetPreviousFile();
            return nextFile != null;
        }

        public IAudioFileModel GetPreviousFile()
        {
            // Takes the files before the current Number and keeps the last one. For numbers 1, 2,
            // 3 with current 2, this returns 1; with current 1 it returns null.
            return AudioFiles.TakeWhile(x => x.Number < CurrentAudioFile.Number).LastOrDefault();
        }

        public IAudioDecoderService DecoderService { get; }


        public void ChangeAudioFile(IAudioFileModel audioFileModel)
        {
            // The given model is not checked against AudioFiles.
            CurrentAudioFile = audioFileModel;
        }
    }
}
