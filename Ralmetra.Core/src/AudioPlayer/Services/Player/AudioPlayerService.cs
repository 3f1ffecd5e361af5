using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Utils.Client;
using ReactiveUI;
using Splat;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public class AudioPlayerService : ReactiveObject, IAudioPlayerService
    {
        private readonly IAudioLibrary _audioLibrary;
        private readonly ILogService _logService;
        private readonly IAudioFileNotificationService _notificationService;
        /// <summary>
        /// Each SerialDisposable disposes its previous subscription when a new one is assigned, so
        /// at most one subscription of each kind is active.
        /// </summary>
        private readonly SerialDisposable _positionUpdateSubscription = new SerialDisposable();
        protected readonly IScheduleProvider ScheduleProvider;
        private readonly ISubject<AudioFileRequest> _changeFileSubject = new Subject<AudioFileRequest>();
        private readonly SerialDisposable _changeFileSubscription = new SerialDisposable();
        private readonly SerialDisposable _notificationSubscription = new SerialDisposable();
        private readonly IObservable<long> _positionUpdateStream;
        private readonly IObservable<long> _changePositionStream;
        private readonly SerialDisposable _changePositionSubscription = new SerialDisposable();
        private readonly object _streamLock = new object();
        private readonly ISubject<Unit> _jumpListEmptySubject = new Subject<Unit>();
        private readonly ISubject<Unit> _jumpElementAddedSubject = new Subject<Unit>();
        private Stack<int> _previousPositions = new Stack<int>();
        private float _audioVolume = VolumeNormal;
        private readonly ISubject<long> _audioEndedSubject;
        private volatile bool _wasPlayingBeforeSeek;
        private readonly object initSync = new object();
        /// <summary>
        /// Starts as NotInitialized, and as a BehaviorSubject it replays the current state to each
        /// new subscriber.
        /// </summary>
        private readonly ISubject<PlayerState> _stateSubject = new BehaviorSubject<PlayerState>(PlayerState.NotInitialized);
        private readonly ISubject<Exception> _errorStream = new Subject<Exception>();
        private readonly ISubject<AudioNotReadyNotification> _requestForNotReadyFileStream = new Subject<AudioNotReadyNotification>();
        private volatile bool _keepChangingPosition;
        /// <summary>
        /// Taken from the last file request and copied into not-ready notifications, so listeners
        /// can tell user-initiated file changes from automatic ones.
        /// </summary>
        private bool _userRequest;
        private volatile bool _deviceInitialized;

        public AudioPlayerService(IAudioLibrary audioLibrary, IAudioFileNotificationService notificationService, IScheduleProvider scheduleProvider, ILogService logService)
        {
            // Each fast forward or rewind tick moves by this many seconds. With the one-second
            // tick below, that covers 4 seconds of audio per real second.
            ChangePositionRateInSeconds = 4;
            _audioLibrary = audioLibrary;
            _logService = logService;
            _notificationService = notificationService;
            ScheduleProvider = scheduleProvider;
            State = PlayerState.NotInitialized;
            PlaybackSpeed = 1f;
            _audioLibrary.Register();
            _audioEndedSubject = new Subject<long>();
            // The stream position is polled every 250 ms on the task pool. The subscription
            // observes on the UI scheduler before it touches the model.
            _positionUpdateStream = Observable.Interval(TimeSpan.FromMilliseconds(250), ScheduleProvider.TaskPool);
            // Ticks once per second on the UI scheduler while fast forward or rewind is held.
            _changePositionStream = Observable.Interval(TimeSpan.FromSeconds(1), ScheduleProvider.UiScheduler);
        }

        private string Tag
        {
            get { return GetType().ToString(); }
        }

        private PlayerState _state;

        public PlayerState State
        {
            get { return _state; }
            private set
            {
                this.RaiseAndSetIfChanged(ref _state, value);
                // This pushes every assignment, even when the value did not change; the property
                // notification above fires only on a change.
                _stateSubject.OnNext(value);
            }
        }

        public IObservable<PlayerState> StateChangeStream => _stateSubject.AsObservable();

        public IObservable<Exception> ErrorStream => _errorStream.AsObservable();

        public IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream
        {
            get { return _requestForNotReadyFileStream.AsObservable(); }
        }

        public IObservable<Unit> JumpListEmptyStream
        {
            get { return _jumpListEmptySubject.AsObservable(); }
        }

        public IObservable<Unit> JumpElementAddedStream
        {
            get { return _jumpElementAddedSubject.AsObservable(); }
        }

        public void ClearPreviousPositionsList()
        {
            _previousPositions.Clear();
        }

        public float PlaybackSpeed { get; private set; }

        public int ChangePositionRateInSeconds { get; }

        private IAudioListModel _currentAudioList;

        public IAudioListModel CurrentAudioList
        {
            get { return _currentAudioList; }
            private set
            {
                this.RaiseAndSetIfChanged(ref _currentAudioList, value);
            }
        }

        /// <summary>
        /// Failures here do not throw. They set Faulted and are pushed to ErrorStream.
        /// </summary>
        public virtual void InitializeAudioList(IAudioListModel audioList)
        {
            try
            {
                CurrentAudioList = audioList;
                SubscribeToListUpdates();
                SubscribeToFileRequests();
                // If the current file is not downloaded, listeners hear about it as soon as the
                // list is loaded, before any Play.
                NotifyIfFileIsNotReadyToPlayback(CurrentAudioList.CurrentAudioFile, CurrentAudioList.AudioId);
            }
            catch (Exception exception)
            {
                _logService.Warning(Tag, $"InitializedAudioList CurrentAudioList: {CurrentAudioList}, CurrentAudioFile: {CurrentAudioList?.CurrentAudioFile}, CurrentAudioList.AudioId {CurrentAudioList?.AudioId} Error {exception}");
                State = PlayerState.Faulted;
                _errorStream.OnNext(exception);
            }
        }

        private void InitializeDevice()
        {
            // Initialization and release share this lock and flag, so the device is initialized at
            // most once until it is released.
            lock (initSync)
            {
                if (!_deviceInitialized)
                {
                    if (!_audioLibrary.Initialize())
                    {
                        State = PlayerState.NotInitialized;
                        return;
                    }

                    _deviceInitialized = true;
                    State = PlayerState.Initialized;
                }
            }
        }

        private void SubscribeToListUpdates()
        {
            // Only events for the list now loaded get through, and consecutive duplicate events
            // are dropped.
            _notificationSubscription.Disposable = _notificationService.AudioFileChangesStream.Where(x => CurrentAudioList != null && x.AudioId == CurrentAudioList.AudioId)
                .DistinctUntilChanged()
                .Subscribe(OnAudioItemChanged);
        }

        private void OnAudioItemChanged(AudioFileEvent audioItem)
        {
            var file = CurrentAudioList.AudioFiles.FirstOrDefault(x => x.Number == audioItem.FileIndex);
            if (file == null) return;
            // Any change type other than IsReady marks the file as not playable.
            file.IsReadyToPlayback = audioItem.ChangeType == AudioFileChangeType.IsReady;
        }

        private void InitializeAudioFile(bool force = false)
        {
            var isReadyToPlayback = NotifyIfFileIsNotReadyToPlayback(CurrentAudioList.CurrentAudioFile, CurrentAudioList.AudioId);
            if (!isReadyToPlayback)
            {
                // Stop frees any streams and leaves the state NotInitialized, so the Play that
                // called this returns without playing.
                Stop();
                return;
            }
            if (State.HasFlag(PlayerState.NotInitialized) || force)
            {
                InitializeDevice();
                // The jump history is reset whenever a new stream is created, so back-jumps never
                // point into another file.
                _previousPositions = new Stack<int>();
                try
                {
                    Stream = _audioLibrary.CreateStream(CurrentAudioList.DecoderService, CurrentAudioList.CurrentAudioFile.LocalFilePath);
                }
                catch (System.IO.EndOfStreamException exception)
                {
                    State = PlayerState.Faulted;
                    _errorStream.OnNext(exception);
                    // A file that ends while it is being opened is treated like one that finished
                    // playing, so playback moves on to the next file.
                    OnStreamEnded();
                    return;
                }
                catch (Exception e)
                {
                    State = PlayerState.Faulted;
                    _errorStream.OnNext(e);
                    return;
                }

                // A handle of 0 means no stream. ClearStreams uses the same convention.
                if (Stream == 0)
                {
                    Stop();
                    return;
                }
                // Playback, tempo, volume and position calls all go to this derived stream. The
                // source stream is kept only so it can be freed.
                StreamFx = _audioLibrary.ConvertStreamToTempoChangeableStream(Stream);
                // The flag is OR'ed in, so any flags already set are kept.
                State = State | PlayerState.Initialized;
            }
        }

        private bool NotifyIfFileIsNotReadyToPlayback(IAudioFileModel audioFile, long audioId)
        {
            if (!audioFile.IsReadyToPlayback)
            {
                var notReadyNotification = new AudioNotReadyNotification(audioFile, audioId, _userRequest);
                _requestForNotReadyFileStream.OnNext(notReadyNotification);
                _logService.Debug(Tag, $"NotifyIfFileIsNotReadyToPlayback Sending notification for not ready file {notReadyNotification}");
                return false;
            }
            return true;
        }

        private void ChangePosition(int time)
        {
            // This overload only updates the model. The stream is moved later, when Play calls
            // SetPosition with the stored position.
            if (CurrentAudioList?.CurrentAudioFile == null || time == CurrentAudioList.CurrentAudioFile.CurrentPosition)
            {
                return;
            }
            CurrentAudioList.CurrentAudioFile.CurrentPosition = time;
        }

        private void SubscribeToFileRequests()
        {
            // Requests are handled on the UI scheduler, and consecutive equal requests are
            // dropped. ChangeAudioFile resubscribes, which clears the memory of the last request,
            // so an equal request passes again after the file changed.
            _changeFileSubscription.Disposable = _changeFileSubject.AsObservable().DistinctUntilChanged().ObserveOn(ScheduleProvider.UiScheduler).Subscribe(request =>
              {
                  _userRequest = request.UserRequest;
                  if (request.Direction == ChangeDirection.Forward)
                  {
                      PlayNextFileIfPossible();
                  }
                  if (request.Direction == ChangeDirection.Backward)
                  {
                      PlayPreviousFileIfPossible();
                  }
              });
        }

        public virtual void Play()
        {
            if (State.HasFlag(PlayerState.NotInitialized))
            {
                if (CurrentAudioList == null)
                {
                    return;
                }
                InitializeAudioFile();
                if (State.HasFlag(PlayerState.NotInitialized) || State.HasFlag(PlayerState.Faulted))
                {
                    return;
                }
            }
            // _keepChangingPosition means a fast forward or rewind has crossed into a new file.
            // The skip ticks are kept running, and Skipping stays set.
            if (!_keepChangingPosition)
            {
                ClearSetPositionSubscription();
                State = PlayerState.Playing;
            }
            else
            {
                State = PlayerState.Playing | PlayerState.Skipping;
            }
            // Tempo, volume, end handler and position are applied before Play on every call,
            // because the stream may have just been created with default settings.
            _audioLibrary.SetTempo(StreamFx, PlaybackSpeed);
            _audioLibrary.SetVolume(StreamFx, _audioVolume);
            _audioLibrary.HandleOnStreamEnded(StreamFx, OnStreamEnded);
            _audioLibrary.SetPosition(StreamFx, CurrentAudioList.CurrentAudioFile.CurrentPosition);
            _audioLibrary.Play(StreamFx);
            SubscribeToPositionUpdates();
        }

        private void ClearSetPositionSubscription()
        {
            _changePositionSubscription.Disposable = Disposable.Empty;
        }

        private void OnStreamEnded()
        {
            // If the file ends during fast forward, this keeps skipping going in the next file.
            if (State.HasFlag(PlayerState.Skipping))
            {
                _keepChangingPosition = true;
            }
            _changeFileSubject.OnNext(new AudioFileRequest(CurrentAudioList.CurrentAudioFile.Number, ChangeDirection.Forward));
        }

        private void SubscribeToPositionUpdates()
        {
            _positionUpdateSubscription.Disposable = _positionUpdateStream.ObserveOn(ScheduleProvider.UiScheduler).Subscribe(_ =>
            {
                UpdateAudioFilePosition();
            });
        }

        private void UpdateAudioFilePosition()
        {
            if (CurrentAudioList?.CurrentAudioFile == null)
            {
                return;
            }
            var positioninMiliSeconds = _audioLibrary.GetStreamPosition(StreamFx);
            // The model is written only while playing, so a position the user is dragging during a
            // seek is not overwritten.
            if (IsPlaying())
            {
                // Seconds are truncated to whole seconds. For example, 12.9 becomes 12.
                CurrentAudioList.CurrentAudioFile.CurrentPosition = (int)_audioLibrary.TranslatePositionToSeconds(StreamFx, positioninMiliSeconds);
            }
        }

        public virtual void Pause()
        {
            _logService.Debug(Tag, "Pause Start");
            if (State == PlayerState.NotInitialized || State == PlayerState.Faulted)
            {
                if (!State.HasFlag(PlayerState.Skipping))
                {
                    return;
                }
            }
            // While skipping is carried across files, the tick subscription must survive the pause
            // and stop done during the file change.
            if (!_keepChangingPosition)
            {
                ClearSetPositionSubscription();
            }
            _audioLibrary.Pause(StreamFx);
            _positionUpdateSubscription.Disposable = Disposable.Empty;
            State = PlayerState.Paused;
            _logService.Debug(Tag, "Pause End");
        }

        public virtual void Stop()
        {
            if (!_keepChangingPosition)
            {
                ClearSetPositionSubscription();
            }
            _positionUpdateSubscription.Disposable = Disposable.Empty;
            ClearStreams();
        }

        private void ClearStreams()
        {
            // The tempo stream is built from the source stream, so it is stopped and freed first.
            if (StreamFx != 0)
            {
                _audioLibrary.Stop(StreamFx);
                _audioLibrary.FreeStream(StreamFx);
                StreamFx = 0;
            }
            if (Stream != 0)
            {
                _audioLibrary.FreeStream(Stream);
                Stream = 0;
            }
            // The device is released on every stop. The next Play re-initializes it, because the
            // state is set back to NotInitialized.
            ReleaseAudioDevice();
            State = PlayerState.NotInitialized;
        }

        private void ReleaseAudioDevice()
        {
            lock (initSync)
            {
                if (_deviceInitialized)
                {
                    _audioLibrary.Free();
                    _deviceInitialized = false;
                }
            }
        }

        public virtual void PlayFromPosition(int fileNumber, int position)
        {
            if (CurrentAudioList == null) return;
            ChangePosition(fileNumber, position);
            Play();
        }

        public void ChangePosition(int fileIndex, int position)
        {
            if (CurrentAudioList == null)
            {
                return;
            }
            // When the file changes, Stop frees the old file's streams, and the target position is
            // stored on the new file before it becomes current.
            Pause();
            if (CurrentAudioList.CurrentAudioFile.Number != fileIndex)
            {
                var file = CurrentAudioList.AudioFiles.FirstOrDefault(x => x.Number == fileIndex);
                if (file != null)
                {
                    Stop();
                    file.CurrentPosition = position;
                    ChangeAudioFile(file);
                    ChangePosition(position);
                }
            }
            else
            {
                ChangePosition(position);
            }
        }

        public void ChangePlaybackSpeed(float playbackSpeed)
        {
            // Differences under 0.001 are ignored, so float noise does not restart playback.
            if (Math.Abs(PlaybackSpeed - playbackSpeed) < 0.001)
            {
                return;
            }
            PlaybackSpeed = playbackSpeed;
            if (IsPlaying())
            {
                // Pause and Play re-apply the new tempo, because Play always calls SetTempo.
                Pause();
                Play(CurrentAudioList.CurrentAudioFile);
            }
        }

        public void StopAndClear()
        {
            Stop();
            CurrentAudioList = null;
        }

        public void BackToPreviousPosition()
        {
            if (_previousPositions == null || !_previousPositions.Any())
            {
                return;
            }
            var isPlaying = IsPlaying();
            if (isPlaying)
            {
                Pause();
            }
            // This pops the most recent position pushed by SeekStarted.
            CurrentAudioList.CurrentAudioFile.CurrentPosition = GetPreviousPosition();
            ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
            if (isPlaying)
            {
                Play(CurrentAudioList.CurrentAudioFile);
            }

            // Sent after the pop, so listeners learn that no further back-jump is possible.
            if (!_previousPositions.Any())
            {
                _jumpListEmptySubject.OnNext(Unit.Default);
            }
        }

        private int GetPreviousPosition()
        {
            if (!_previousPositions.Any())
            {
                return 0;
            }
            return _previousPositions.Pop();
        }

        public virtual void SeekStarted(float? oldPosition = null)
        {
            // When there is nothing to seek in, this is recorded so the matching SeekToPosition
            // does nothing.
            if (CurrentAudioList?.CurrentAudioFile?.CurrentPosition == null)
            {
                _lastSeekStartedFailed = true;
                return;
            }

            // Polling stops during the seek, so the position chosen by the user is not replaced by
            // the stream position.
            _positionUpdateSubscription.Disposable = Disposable.Empty;

            _wasPlayingBeforeSeek = IsPlaying();
            if (_wasPlayingBeforeSeek)
            {
                Pause();
            }
            // The position from before the seek is pushed, so BackToPreviousPosition can return to
            // it. An explicit oldPosition takes priority.
            _previousPositions?.Push((int)(oldPosition ?? CurrentAudioList.CurrentAudioFile.CurrentPosition));
            _lastSeekStartedFailed = false;
        }

        protected bool _lastSeekStartedFailed;

        /// <summary>
        /// This seeks to whatever CurrentPosition holds now, and resumes only if playback was
        /// running when the seek started.
        /// </summary>
        public virtual void SeekToPosition()
        {
            if (_lastSeekStartedFailed || CurrentAudioList?.CurrentAudioFile?.CurrentPosition==null)
            {
                return;
            }
            try
            {
                ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                if (_wasPlayingBeforeSeek)
                {
                    Play(CurrentAudioList.CurrentAudioFile);
                }
                _jumpElementAddedSubject.OnNext(Unit.Default);
            }
            catch (NullReferenceException e)
            {
                _logService.Report(e, "NullPointers", $"CurrentAudioList={CurrentAudioList == null} CurrentAudioList.CurrentAudioFile={CurrentAudioList?.CurrentAudioFile == null} _jumpElementAddedSubject={_jumpElementAddedSubject == null}");
                throw;
            }
        }

        public bool IsPlaying()
        {
            // This is a bit test, so Playing combined with Skipping also counts as playing.
            return (State & PlayerState.Playing) != 0;
        }

        public bool IsRewinding()
        {
            return State.HasFlag(PlayerState.Skipping);
        }

        public void SetVolume(float volume)
        {
            _audioVolume = volume;
            if (IsPlaying())
            {
                _audioLibrary.SetVolume(StreamFx, _audioVolume);
            }
        }

        private void PlayPreviousFileIfPossible()
        {
            if (CurrentAudioList == null)
            {
                return;
            }
            if (CurrentAudioList.HasPreviousFile())
            {
                PreviousFile(CurrentAudioList.GetPreviousFile());
            }
            else
            {
                GoToStart();
            }
        }

        private void PlayNextFileIfPossible()
        {
            if (CurrentAudioList == null)
            {
                return;
            }
            if (CurrentAudioList.HasNextFile())
            {
                NextFile(CurrentAudioList.GetNextFile());
            }
            else
            {
                GoToEnd();
            }
        }

        private void PreviousFile(IAudioFileModel previousAudioFile)
        {
            var isPlaying = IsPlaying();
            if (isPlaying)
            {
                Pause();
            }
            Stop();
            CurrentAudioList.ChangeAudioFile(previousAudioFile);
            if (_keepChangingPosition)
            {
                // Rewinding into the previous file resumes just before its end. For example, a
                // length of 600 and a rate of 4 gives 596.
                previousAudioFile.CurrentPosition = previousAudioFile.LengthInSeconds - (int)TimeSpan.FromSeconds(ChangePositionRateInSeconds).TotalSeconds;
            }
            else
            {
                previousAudioFile.CurrentPosition = 0;
            }
            ChangePosition(previousAudioFile.CurrentPosition);
            var isReadyToPlayback = NotifyIfFileIsNotReadyToPlayback(previousAudioFile, CurrentAudioList.AudioId);
            if (!isReadyToPlayback)
            {
                // When the target file is not downloaded, any carried-over skipping ends here, so
                // the ticks stop.
                _keepChangingPosition = false;
                ClearSetPositionSubscription();
                return;
            }
            if (isPlaying)
            {
                Play(previousAudioFile);
            }
        }

        private void NextFile(IAudioFileModel nextAudioFile)
        {
            var isPlaying = IsPlaying();
            if (isPlaying)
            {
                Pause();
            }
            Stop();
            CurrentAudioList.ChangeAudioFile(nextAudioFile);
            nextAudioFile.CurrentPosition = 0;
            ChangePosition(nextAudioFile.CurrentPosition);
            var isReadyToPlayback = NotifyIfFileIsNotReadyToPlayback(nextAudioFile, CurrentAudioList.AudioId);
            if (!isReadyToPlayback)
            {
                _keepChangingPosition = false;
                ClearSetPositionSubscription();
                return;
            }
            if (isPlaying)
            {
                Play(nextAudioFile);
            }
        }

        private void GoToEnd()
        {
            // Parking at the full length marks the last file as finished, before the end is
            // reported, so a listener that moves the place keeps its move.
            CurrentAudioList.CurrentAudioFile.CurrentPosition = CurrentAudioList.CurrentAudioFile.LengthInSeconds;
            ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
            if (IsPlaying())
            {
                Pause();
                // The end of the book is reported only if playback was running when the last file
                // ran out.
                _audioEndedSubject.OnNext(CurrentAudioList.Id);
            }
        }

        private void GoToStart()
        {
            if (IsPlaying())
            {
                Pause();
            }
            CurrentAudioList.CurrentAudioFile.CurrentPosition = 0;
            ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
        }

        public virtual void RequestPreviousFile()
        {
            if (CurrentAudioList?.CurrentAudioFile == null)
            {
                return;
            }
            _changeFileSubject.OnNext(new AudioFileRequest(CurrentAudioList.CurrentAudioFile.Number, ChangeDirection.Backward, true));
        }

        public virtual void RequestNextFile()
        {
            if (CurrentAudioList?.CurrentAudioFile == null)
            {
                return;
            }
            _changeFileSubject.OnNext(new AudioFileRequest(CurrentAudioList.CurrentAudioFile.Number, ChangeDirection.Forward, true));
        }

        public virtual void FastRewind()
        {
            if (CurrentAudioList?.CurrentAudioFile == null)
            {
                return;
            }
            State |= PlayerState.Skipping;
            _changePositionSubscription.Disposable = _changePositionStream.Subscribe(_ =>
            {
                // The flag is cleared on every tick. It is set again only when this tick hands
                // over to another file.
                _keepChangingPosition = false;
                // For example, with the rate at 4 and the position at 3, the next step would pass
                // the start, so control moves to the previous file.
                if (CurrentAudioList.CurrentAudioFile.CurrentPosition < ChangePositionRateInSeconds)
                {
                    if (!CurrentAudioList.HasPreviousFile())
                    {
                        ClearSetPositionSubscription();
                        GoToStart();
                        return;
                    }
                    CurrentAudioList.CurrentAudioFile.DeclineBy(TimeSpan.FromSeconds(ChangePositionRateInSeconds));
                    ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    if (State.HasFlag(PlayerState.Playing))
                    {
                        _audioLibrary.SetPosition(StreamFx, CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    }
                    // This is set before the request, which is handled later on the UI scheduler.
                    // PreviousFile and Play read it, to start near the end and to keep ticking.
                    _keepChangingPosition = true;
                    RequestPreviousFile();
                }
                else
                {
                    CurrentAudioList.CurrentAudioFile.DeclineBy(TimeSpan.FromSeconds(ChangePositionRateInSeconds));
                    ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    if (State.HasFlag(PlayerState.Playing))
                    {
                        _audioLibrary.SetPosition(StreamFx, CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    }
                }
            });
        }

        public virtual void FastForward()
        {
            if (CurrentAudioList?.CurrentAudioFile == null)
            {
                return;
            }
            State |= PlayerState.Skipping;
            _changePositionSubscription.Disposable = _changePositionStream.Subscribe(_ =>
            {
                _keepChangingPosition = false;
                // Uses <=, so reaching exactly the last step (for example, 4 seconds left at a
                // rate of 4) already moves to the next file.
                if (CurrentAudioList.CurrentAudioFile.LeftToPlay <= ChangePositionRateInSeconds)
                {
                    if (!CurrentAudioList.HasNextFile())
                    {
                        ClearSetPositionSubscription();
                        GoToEnd();
                        return;
                    }
                    CurrentAudioList.CurrentAudioFile.AdvanceBy(TimeSpan.FromSeconds(ChangePositionRateInSeconds));
                    ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    if (State.HasFlag(PlayerState.Playing))
                    {
                        _audioLibrary.SetPosition(StreamFx, CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    }
                    _keepChangingPosition = true;
                    RequestNextFile();
                }
                else
                {
                    CurrentAudioList.CurrentAudioFile.AdvanceBy(TimeSpan.FromSeconds(ChangePositionRateInSeconds));
                    ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    if (State.HasFlag(PlayerState.Playing))
                    {
                        _audioLibrary.SetPosition(StreamFx, CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    }
                }
            });
        }

        public virtual void JumpBackward(TimeSpan period)
        {
            if (CurrentAudioList?.CurrentAudioFile == null || !CurrentAudioList.CurrentAudioFile.IsReadyToPlayback)
            {
                return;
            }
            var isPlaying = IsPlaying();
            Pause();
            CurrentAudioList.CurrentAudioFile.DeclineBy(period);
            ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
            if (isPlaying)
            {
                Play(CurrentAudioList.CurrentAudioFile);
            }
        }

        public virtual void JumpForward(TimeSpan period)
        {
            try
            {
                if (CurrentAudioList?.CurrentAudioFile == null || !CurrentAudioList.CurrentAudioFile.IsReadyToPlayback)
                {
                    return;
                }
                var isPlaying = IsPlaying();
                // A jump past the end of a file does not carry the remainder over. For example,
                // with 10 s left and a jump of 30 s, the next file starts at 0.
                if (CurrentAudioList.CurrentAudioFile.LeftToPlay < period.TotalSeconds)
                {
                    if (!CurrentAudioList.HasNextFile())
                    {
                        // On the last file, the jump stops at its end, paused.
                        Pause();
                        CurrentAudioList.CurrentAudioFile.CurrentPosition = CurrentAudioList.CurrentAudioFile.LengthInSeconds;
                        ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                        return;
                    }
                    ResetPositionOfNextFile();
                    RequestNextFile();
                }
                else
                {
                    if (isPlaying)
                    {
                        Pause();
                    }
                    CurrentAudioList.CurrentAudioFile.AdvanceBy(period);
                    ChangePosition(CurrentAudioList.CurrentAudioFile.CurrentPosition);
                    if (isPlaying)
                    {
                        Play(CurrentAudioList.CurrentAudioFile);
                    }
                }
            }
            catch (NullReferenceException e)
            {
                _logService.Report(e, "NullPointers", $"CurrentAudioList={CurrentAudioList == null} CurrentAudioList.CurrentAudioFile={CurrentAudioList?.CurrentAudioFile}");
                throw;
            }
        }

        /// <summary>
        /// Play, when not skipping across files, clears the tick subscription and sets the state to
        /// plain Playing. Pause also clears the ticks.
        /// </summary>
        public void StopSkipping()
        {
            if (IsPlaying())
            {
                Play();
            }
            else
            {
                Pause();
            }
        }

        private void ResetPositionOfNextFile()
        {
            if (CurrentAudioList.HasNextFile())
            {
                CurrentAudioList.GetNextFile().CurrentPosition = 0;
            }
        }

        private void Play(IAudioFileModel audioFile)
        {
            ChangeAudioFile(audioFile);
            Play();
        }

        private void ChangeAudioFile(IAudioFileModel audioFile)
        {
            // Resubscribing is needed only on a real change, so equal requests after the change
            // are not filtered as duplicates.
            if (!CurrentAudioList.CurrentAudioFile.Equals(audioFile))
            {
                CurrentAudioList.ChangeAudioFile(audioFile);
                SubscribeToFileRequests();
            }
        }

        /// <summary>
        /// Handles are read and written under _streamLock. A value of 0 means no stream.
        /// </summary>
        protected int Stream
        {
            get
            {
                int stream;
                lock (_streamLock)
                {
                    stream = _stream;
                }
                return stream;
            }
            set
            {
                lock (_streamLock)
                {
                    _stream = value;
                }
            }
        }

        protected int StreamFx
        {
            get
            {
                int stream;
                lock (_streamLock)
                {
                    stream = _streamFx;
                }
                return stream;
            }
            set
            {
                lock (_streamLock)
                {
                    _streamFx = value;
                }
            }
        }
        private int _stream;
        private int _streamFx;
        public IObservable<long> AudioEndedStream => _audioEndedSubject.AsObservable();
        public static float VolumeDuck = 0.2f;
        public static float VolumeNormal = 1.0f;
    }
}
