/*
 * Extends the audio player so that playback is cut into listened regions, each a file index plus a
 * start and end second, which are pushed to the region controller. A region opens when playback
 * starts, is closed and sent every ten seconds while playing, and is closed and dropped before any
 * seek, skip, file change, list change or stop. After seeks and jumps a new region starts twenty
 * seconds ahead of the position, so audio heard right after a user jump is counted only once
 * playback passes that point. One lock guards the current region, and a serial disposable holds
 * the single periodic send timer.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Reporting;
using Ralmetra.Mobile.UI;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    public class WordCountingAudioPlayerService : AudioPlayerService
    {
        private readonly IAudioRegionController _audioRegionController;
        private readonly ILogService _logService;

        /// <summary>
        /// The region being listened to; null means none is open.
        /// </summary>
        private AudioRegion _audioRegion;
        private readonly object _wordCountingRegionLock = new object();
        /// <summary>
        /// Holds at most one periodic send timer, because assigning a new one disposes the old one.
        /// </summary>
        private readonly SerialDisposable _serialDisposable = new SerialDisposable();
        /// <summary>
        /// Set before a jump so that SendAudioRegion skips its start correction and
        /// StartAudioRegion delays instead of opening a region; DelayAudioRegion clears it.
        /// </summary>
        private volatile bool _needDelay;

        /// <summary>
        /// Seconds between periodic sends, and also the span kept when a drifted start is
        /// corrected.
        /// </summary>
        private const int SendRegionInterval = 10;
        /// <summary>
        /// Seconds skipped after a user jump, and the drift beyond which a region's start counts as
        /// stale.
        /// </summary>
        private const int ListenWithoutUserActionInterval = 20;

        private readonly bool _logOn;
        
        private string Tag { get { return this.GetType().ToString(); }}

        public WordCountingAudioPlayerService(IAudioLibrary audioLibrary,
            IAudioRegionController audioRegionController,
            ILogService logService,
            IAudioFileNotificationService notificationService,
            IScheduleProvider scheduleProvider)
            : base(audioLibrary, notificationService, scheduleProvider, logService)
        {
            this._audioRegionController = audioRegionController;
            _logService = logService;
        }

        /// <summary>
        /// Each call replaces the previous timer; ticks are ignored while paused or rewinding.
        /// </summary>
        private void PeriodicalRegionSend()
        {
            _serialDisposable.Disposable = Observable.Interval(TimeSpan.FromSeconds(SendRegionInterval))
                .Where(_ => IsPlaying() && !IsRewinding())
                .SubscribeOn(ScheduleProvider.TaskPool)
                .Subscribe(_ =>
                {
                    try
                    {
                        Log("PeriodicalRegionSend-SendAudioRegion");
                        // A successful send nulls the region, so the next one starts exactly at
                        // the sent end; if nothing was sent, the open region is kept.
                        var position = SendAudioRegion();
                        if (_audioRegion == null)
                        {
                            Log("PeriodicalRegionSend-StartAudioRegion");
                            // The position is null when nothing was sent, and StartAudioRegion
                            // then falls back to the current playback position.
                            StartAudioRegion(position);
                        }
                    }
                    catch (Exception ex)
                    {
						_logService.LogEvent(Tag, $"PeriodicalRegionSend");
						_logService.BlackBox(ex, "");
                    }
                });
        }

        #region overrides

        public override void Play()
        {
            base.Play();
            // A new region is opened when none exists, or when the player reports it is not
            // initialized, which replaces a stale one.
            if ((_audioRegion == null) || (State & PlayerState.NotInitialized) != 0)
            {
                Log("Play-StartAudioRegion");
                StartAudioRegion();
            }

            // Restarts the ten-second timer, disposing any earlier one.
            PeriodicalRegionSend();

        }

        public override void Pause()
        {
            Log("Pause Start");

            base.Pause();

            // Without an open region the method returns before the timer is cleared, and the
            // timer's ticks are then filtered out by the IsPlaying check.
            if (_audioRegion == null)
                return;

            Log("Pause-SendAudioRegion Start");
            SendAudioRegion();
            Log("Pause-SendAudioRegion End");

            // Stops the periodic sends; Play restarts them.
            _serialDisposable.Disposable = Disposable.Empty;

            Log("Pause End");
        }

        public override void SeekStarted(float? oldPosition = null)
        {
            Log($"SeekStarted-SendAudioRegion Start");
            lock (_wordCountingRegionLock)
            {
                // Records the position before the seek as the end; SendAudioRegion still replaces
                // the end with the current position when it sends.
                if (_audioRegion != null)
                    _audioRegion.EndPosition = oldPosition.HasValue ? (int)oldPosition.Value : 0;                
            }

            // Set before sending, so a start far from the current position is sent uncorrected and
            // the next StartAudioRegion delays.
            _needDelay = true;
            SendAudioRegion();
            Log("SeekStarted-SendAudioRegion End");
            lock (_wordCountingRegionLock)
            {
                // The region is dropped even when SendAudioRegion did not send it.
                _audioRegion = null;                
            }
            base.SeekStarted(oldPosition);
        }

        public override void SeekToPosition()
        {
            base.SeekToPosition();
            Log("SeekToPosition-DelayAudioRegion");
            // Opens a region twenty seconds past the new position and clears _needDelay.
            DelayAudioRegion();
        }

        public override void JumpBackward(TimeSpan period)
        {
            base.JumpBackward(period);

            Log("JumpBackward-DelayAudioRegion");
            DelayAudioRegion();
        }

        public override void JumpForward(TimeSpan period)
        {
            base.JumpForward(period);

            Log("JumpForward-DelayAudioRegion");
            DelayAudioRegion();
        }

        /// <summary>
        /// No delayed region is created here; the next StartAudioRegion sees _needDelay and creates
        /// one.
        /// </summary>
        public override void FastRewind()
        {
            _needDelay = true;
            Log("FastRewind-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }
            base.FastRewind();
        }

        public override void FastForward()
        {
            _needDelay = true;
            Log("FastForward-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;                
            }
            base.FastForward();
        }

        /// <summary>
        /// Sends what was heard in the current file before the base class switches files; the next
        /// region is opened by Play or by the periodic timer.
        /// </summary>
        public override void RequestNextFile()
        {
            Log("RequestNextFile-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }
            base.RequestNextFile();
        }

        public override void RequestPreviousFile()
        {
            Log("RequestPreviousFile-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }
            base.RequestPreviousFile();
        }

        public override void PlayFromPosition(int fileNumber, int position)
        {
            Log("PlayFromPosition-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }
            base.PlayFromPosition(fileNumber, position);
        }

        public override void InitializeAudioList(IAudioListModel audioList)
        {
            // The timer starts before the previous list's pending region is sent and dropped.
            PeriodicalRegionSend();
            Log("InitializeAudioList-SendAudioRegion");
            SendAudioRegion();
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }
            base.InitializeAudioList(audioList);
        }

        public override void Stop()
        {
            Log("Stop-SendAudioRegion");
            SendAudioRegion();
            _serialDisposable.Disposable = Disposable.Empty;
            
            lock (_wordCountingRegionLock)
            {
                _audioRegion = null;
            }

            base.Stop();
        }

        #endregion

        #region Word Counting
        /// <summary>
        /// Opens a region at startPosition or at the current playback position, unless rewinding or
        /// a jump delay is pending.
        /// </summary>
        private void StartAudioRegion(int? startPosition = null)
        {
            Log($"StartAudioRegion startPosition:{startPosition}");
            if (IsRewinding())
            {
                Log("StartAudioRegion return isRewinding");
                return;
            }

            if (_needDelay)
            {
                DelayAudioRegion();
                Log("StartAudioRegion return _needDelay");
                return;
            }

            Log($"StartAudioRegion CurrentAudioList:{(CurrentAudioList == null? "NULL" : "NOTNULL")}, CurrentAudioFile:{(CurrentAudioList?.CurrentAudioFile == null? "NULL" : "NOTNULL")}, CurrentPosition:{CurrentAudioList?.CurrentAudioFile?.CurrentPosition}");

            // If the position is not ready yet, it retries once after 250 ms, provided playback is
            // still running and not rewinding; the retry runs this same check again.
            if (CurrentAudioList?.CurrentAudioFile == null || CurrentAudioList.CurrentAudioFile.CurrentPosition < 0)
            {
                Log("StartAudioRegion delay 250");
                Observable.Timer(TimeSpan.FromMilliseconds(250))
                    .Where(_ => IsPlaying() && !IsRewinding())
                    .Subscribe(_ => StartAudioRegion(startPosition), ex =>
                    {
                        _logService.LogEvent(Tag, $"StartAudioRegion");
                        _logService.BlackBox(ex, "");
                    });

                return;
            }

            lock (_wordCountingRegionLock)
            {
                _audioRegion = new AudioRegion
                {
                    VersionId = CurrentAudioList.Id,
                    FileIndex = CurrentAudioList.CurrentAudioFile.Number,
                    StartPosition = startPosition ?? CurrentAudioList.CurrentAudioFile.CurrentPosition
                };
            }

        }

        /// <summary>
        /// Copies the open region under the lock, checks it against the current position, and sends
        /// it only when playback has moved past its start; returns the sent end position, or null.
        /// </summary>
        private int? SendAudioRegion()
        {
            Log("SendAudioRegion");
            int? endPosition = null;
            try
            {
                if (CurrentAudioList?.CurrentAudioFile == null)
                {
                    Log($"SendAudioRegion CurrentAudioList:{(CurrentAudioList == null ? "NULL" : "NOTNULL")}, CurrentAudioFile:{(CurrentAudioList?.CurrentAudioFile == null ? "NULL" : "NOTNULL")}");
                    return null;
                }
                AudioRegion audioRegionSnapshot = null;
                lock (_wordCountingRegionLock)
                {
                    if (_audioRegion != null)
                    {
                        audioRegionSnapshot = new AudioRegion
                        {
                            VersionId = _audioRegion.VersionId,
                            EndPosition = _audioRegion.EndPosition,
                            FileIndex = _audioRegion.FileIndex,
                            StartPosition = _audioRegion.StartPosition
                        };
                    }
                    Log($"SendAudioRegion audioRegion:{audioRegionSnapshot}");
                    if (audioRegionSnapshot == null)
                    {
                        return null;
                    }

                    // A nonzero end below the start is not sent; EndPosition stays zero unless
                    // SeekStarted set it.
                    if (audioRegionSnapshot.StartPosition > audioRegionSnapshot.EndPosition && audioRegionSnapshot.EndPosition != 0)
                    {
                        Log($"SendAudioRegion region not sent startPosition:{audioRegionSnapshot.StartPosition}, endPosition:{audioRegionSnapshot.EndPosition} ");
                        return null;
                    }

                    // Example: start 100, current position 150 and no jump pending give a drift of
                    // 50, which is over 20, so the start becomes 140 and only [140, 150] is sent.
                    if (Math.Abs(audioRegionSnapshot.StartPosition - CurrentAudioList.CurrentAudioFile.CurrentPosition) >
                        ListenWithoutUserActionInterval && !_needDelay)
                    {
                        var correctStart = CurrentAudioList.CurrentAudioFile.CurrentPosition - SendRegionInterval;
                        // Clamped so that a current position under ten seconds gives a start of 0.
                        audioRegionSnapshot.StartPosition = correctStart > 0 ? correctStart : 0;
                        Log($"SendAudioRegion correctStart:{audioRegionSnapshot.StartPosition} ");
                    }

                    // Only forward progress is sent; a start at or after the current position
                    // leaves the region open, which is how a delayed region waits.
                    if (audioRegionSnapshot.StartPosition < CurrentAudioList.CurrentAudioFile.CurrentPosition)
                    {
                        audioRegionSnapshot.EndPosition = CurrentAudioList.CurrentAudioFile.CurrentPosition;
                        endPosition = audioRegionSnapshot.EndPosition;
                        Log($"sending audio region {audioRegionSnapshot}");
                        _audioRegionController.OnRegionListened(audioRegionSnapshot);
                        // Cleared inside the lock after sending, so the next region starts fresh.
                        _audioRegion = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and null is returned, so callers carry on.
                _logService.Warning(Tag, $"SendAudioRegion Error exception: {ex}");
            }

            return endPosition;
        }

        /// <summary>
        /// Example: a jump to 300 opens a region starting at 320; at 330 the periodic send reports
        /// [320, 330], so the first 20 seconds after the jump are not counted.
        /// </summary>
        private void DelayAudioRegion()
        {
            Log("DelayAudioRegion start");
            if (CurrentAudioList?.CurrentAudioFile == null)
                return;

            lock (_wordCountingRegionLock)
            {
                _audioRegion = new AudioRegion();
                _audioRegion.VersionId = CurrentAudioList.Id;
                _audioRegion.FileIndex = CurrentAudioList.CurrentAudioFile.Number;
                _audioRegion.StartPosition = CurrentAudioList.CurrentAudioFile.CurrentPosition + ListenWithoutUserActionInterval;
            }

            // Cleared outside the lock; a region already exists, so later StartAudioRegion calls
            // proceed normally.
            _needDelay = false;
        }

        #endregion

        private void Log(string message)
        {
            if (_logOn)
            {
                _logService.Debug(Tag, message);
            }
        }
    }
}
