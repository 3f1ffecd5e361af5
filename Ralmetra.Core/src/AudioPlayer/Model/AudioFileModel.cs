/*
 * Holds the playback state of one audio file for binding. LeftToPlay is kept equal to
 * LengthInSeconds minus CurrentPosition through a subscription made in the constructor. AdvanceBy
 * and DeclineBy move the position in whole seconds and clamp it to the file bounds. Two models
 * count as equal when their path and number match.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;

namespace Ralmetra.Core.AudioPlayer.Model
{
    public class AudioFileModel : BaseModel, IAudioFileModel
    {
        private int _number;
        private string _localFilePath;
        private int _lengthInSeconds;
        private int _currentPosition;
        private int _leftToPlay;
        private string _title;
        /// <summary>
        /// volatile makes a read from any thread see the latest written flag.
        /// </summary>
        private volatile bool _isReadyToPlayback;

        public AudioFileModel()
        {
            // skipInitial false makes both streams fire at once, so LeftToPlay is computed at
            // construction; after that, either property changing recomputes it.
            Observable.Merge(this.ObservableForProperty(vm => vm.CurrentPosition, skipInitial: false),
                this.ObservableForProperty(vm => vm.LengthInSeconds, skipInitial: false)).Subscribe(_ => UpdateLeftToPlay());
        }

        private void UpdateLeftToPlay()
        {
            LeftToPlay = LengthInSeconds - CurrentPosition;
        }

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged(nameof(Number));
            }
        }

        public string LocalFilePath
        {
            get { return _localFilePath; }
            set
            {
                _localFilePath = value;
                this.RaisePropertyChanged(nameof(LocalFilePath));
            }
        }

        public int LengthInSeconds
        {
            get { return _lengthInSeconds; }
            set
            {
                _lengthInSeconds = value;
                this.RaisePropertyChanged(nameof(LengthInSeconds));
            }
        }
        public int CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                // Assigning the same position returns early, so no notification fires and
                // LeftToPlay is not recomputed.
                if (_currentPosition == value)
                    return;
                _currentPosition = value;
                this.RaisePropertyChanged(nameof(CurrentPosition));
            }
        }
        public int LeftToPlay
        {
            get { return _leftToPlay; }
            set
            {
                _leftToPlay = value;
                this.RaisePropertyChanged(nameof(LeftToPlay));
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

        public bool IsReadyToPlayback
        {
            get { return _isReadyToPlayback; }
            set
            {
                _isReadyToPlayback = value;
                this.RaisePropertyChanged();
            }
        }

        public void AdvanceBy(TimeSpan time)
        {
            // Past the end, the position clamps to the length. With length 300, position 290 and a
            // 15 s step, LeftToPlay is 10, so the position becomes 300. A step of 1.5 s moves it
            // by only 1, because the cast truncates.
            if (LeftToPlay < time.TotalSeconds)
            {
                CurrentPosition = LengthInSeconds;
                return;
            }
            CurrentPosition += (int)time.TotalSeconds;
        }

        public void DeclineBy(TimeSpan time)
        {
            // The position clamps at 0 when stepping back further than the current position.
            if(CurrentPosition < time.TotalSeconds)
            {
                CurrentPosition = 0;
                return;
            }
            CurrentPosition -= (int) time.TotalSeconds;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            AudioFileModel other = obj as AudioFileModel;
            if (other == null)
                return false;
            return LocalFilePath == other.LocalFilePath && Number == other.Number;
        }
        /// <summary>
        /// The hash combines the same two fields as Equals, so equal models hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return LocalFilePath.GetHashCode() ^ Number.GetHashCode();
        }
    }
}
