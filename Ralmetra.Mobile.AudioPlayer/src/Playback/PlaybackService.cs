/*
 * Serves as a shared base for platform playback services by passing most playback commands and
 * state through to the IAudioPlayerService it is given. Play, InitializeAudioList and
 * ChangePosition are wrapped in Observable.Create, so the player call runs only when the returned
 * observable is subscribed and again on every subscription. The toggle methods choose between
 * pausing, playing and initializing from the player's current state. Starting, stopping and
 * releasing the audio service itself are left to subclasses.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public abstract class PlaybackService : IPlaybackService
    {

        /// <summary>
        /// Public, static and writable, so an assignment anywhere changes the level seen by every
        /// instance.
        /// </summary>
        public static float VolumeDuck = 0.2f;
        public static float VolumeNormal = 1.0f;

        protected ILogService LogService { get; }
        protected IAudioPlayerService AudioPlayer { get; }
        protected IScheduleProvider ScheduleProvider { get; }



        protected PlaybackService(ILogService logService, IAudioPlayerService audioPlayer, IScheduleProvider scheduleProvider)
        {
            LogService = logService;
            AudioPlayer = audioPlayer;
            ScheduleProvider = scheduleProvider;
        }


        /// <summary>
        /// When playing, the pause happens right away and an already completed observable is
        /// returned; otherwise nothing plays until the caller subscribes to the result of Play.
        /// </summary>
        public virtual IObservable<Unit> TogglePlaybackState()
        {
            if (AudioPlayer.IsPlaying())
            {
                Pause();
                return Observable.Return(Unit.Default);
            }
            return Play();
        }

        /// <summary>
        /// Emits a single Unit and completes after the player call returns; disposing the
        /// subscription does not undo the play.
        /// </summary>
        public virtual IObservable<Unit> Play()
        {
            return Observable.Create<Unit>(obs =>
            {
                AudioPlayer.Play();
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// The IsPlaying check makes Pause a no-op when nothing is playing.
        /// </summary>
        public virtual void Pause()
        {
            LogService.Debug("PlaybackService", "Pause Start");
            if (AudioPlayer.IsPlaying())
            {
                AudioPlayer.Pause();
            }
            LogService.Debug("PlaybackService", "Pause End");
        }

        /// <summary>
        /// Returns false instead of throwing when no player was supplied.
        /// </summary>
        public bool IsPlaying()
        {
            return AudioPlayer?.IsPlaying() ?? false;
        }

        public virtual void Stop()
        {
            AudioPlayer.Stop();
        }

        /// <summary>
        /// Calls the virtual Stop first, so a subclass override of Stop also runs before the
        /// player's own StopAndClear.
        /// </summary>
        public virtual void StopAndClear()
        {
            Stop();
            AudioPlayer.StopAndClear();
        }

        public void RequestNextFile()
        {
            AudioPlayer.RequestNextFile();
        }

        public void RequestPreviousFile()
        {
            AudioPlayer.RequestPreviousFile();
        }

        public void FastForward()
        {
            AudioPlayer.FastForward();
        }

        public void FastRewind()
        {
            AudioPlayer.FastRewind();
        }

        public void JumpBackward(TimeSpan period)
        {
            AudioPlayer.JumpBackward(period);
        }

        public void JumpForward(TimeSpan period)
        {
            AudioPlayer.JumpForward(period);
        }

        public void SeekStarted(float? value = null)
        {
            AudioPlayer.SeekStarted(value);
        }

        public void SeekToPosition()
        {
            AudioPlayer.SeekToPosition();
        }

        public void BackToPreviousPosition()
        {
            AudioPlayer.BackToPreviousPosition();
        }

        public IObservable<PlayerState> StateChangeStream => AudioPlayer.StateChangeStream;

        public PlayerState State => AudioPlayer.State;

        public IAudioListModel CurrentAudioList => AudioPlayer.CurrentAudioList;

        /// <summary>
        /// Virtual so subclasses can add work around starting playback at a chapter and position.
        /// </summary>
        public virtual void PlayFromPosition(int chapterNumber, int position)
        {
            AudioPlayer.PlayFromPosition(chapterNumber, position);
        }

        /// <summary>
        /// The player is initialized on whatever scheduler the subscription runs on; the toggle
        /// overload below pushes this onto the task pool.
        /// </summary>
        public IObservable<Unit> InitializeAudioList(IAudioListModel audioList)
        {
            return Observable.Create<Unit>(obs =>
            {
                AudioPlayer.InitializeAudioList(audioList);
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public void StopSkipping()
        {
            AudioPlayer.StopSkipping();
        }

        public IObservable<Unit> ChangePosition(int fileIndex, int position)
        {
            return Observable.Create<Unit>(obs =>
            {
                AudioPlayer.ChangePosition(fileIndex, position);
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });

        }

        public IObservable<Unit> JumpListEmptyStream => AudioPlayer.JumpListEmptyStream;

        public IObservable<Unit> JumpElementAddedStream => AudioPlayer.JumpElementAddedStream;

        public IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream => AudioPlayer.RequestForNotReadyFileStream;

        public void ClearPreviousPositionsList()
        {
            AudioPlayer.ClearPreviousPositionsList();
        }

        public float PlaybackSpeed => AudioPlayer.PlaybackSpeed;

        public void ChangePlaybackSpeed(float playbackSpeed)
        {
            AudioPlayer.ChangePlaybackSpeed(playbackSpeed);
        }

        /// <summary>
        /// Only prepares a player that is still NotInitialized, on the task pool with results
        /// observed on the UI scheduler; it never starts playback, and does nothing for a null list
        /// or an already initialized player.
        /// </summary>
        public virtual void TogglePlaybackState(IAudioListModel audioList)
        {
            if (audioList == null) return;
            if (AudioPlayer.State == PlayerState.NotInitialized)
            {
                InitializeAudioList(audioList).SubscribeOn(ScheduleProvider.TaskPool)
                    .ObserveOn(ScheduleProvider.UiScheduler).Subscribe();
            }
        }

        public bool IsPlaybackReady()
        {
            // Ready means neither the NotInitialized nor the Faulted flag is set, so any combination
            // including either counts as not ready.
            return !State.HasFlag(PlayerState.NotInitialized) && !State.HasFlag(PlayerState.Faulted);
        }

        /// <summary>
        /// Subclasses supply the platform specific start, stop and release of the underlying audio
        /// service.
        /// </summary>
        public abstract void StopAudioService();

        public abstract void StartAudioService();

        public abstract void ReleaseResource();
    }


}
