/*
 * Player control contract: play, pause and stop, file navigation, fast seeking and timed jumps,
 * drag seeking, a jump-back history, playback speed and loading an IAudioListModel. State is both
 * readable through State and observable through StateChangeStream. Jump history changes surface on
 * JumpListEmptyStream and JumpElementAddedStream, and AudioNotReadyNotification values arrive on
 * RequestForNotReadyFileStream.
 */
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using System;
using System.Reactive;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    public interface IPlaybackService
    {
        /// <summary>
        /// TogglePlaybackState has two overloads: this one returns an observable, the one taking an
        /// IAudioListModel returns nothing.
        /// </summary>
        IObservable<Unit> TogglePlaybackState();
        IObservable<Unit> Play();
        void Pause();
        bool IsPlaying();
        void Stop();
        void StopAndClear();
        void RequestNextFile();
        void RequestPreviousFile();
        void FastForward();
        void FastRewind();
        /// <summary>
        /// Both jumps take a TimeSpan, the period to move by.
        /// </summary>
        void JumpBackward(TimeSpan period);
        void JumpForward(TimeSpan period);
        /// <summary>
        /// value is a nullable float, so a seek can start without a position.
        /// </summary>
        void SeekStarted(float? value);
        void SeekToPosition();
        void BackToPreviousPosition();
        IObservable<PlayerState> StateChangeStream { get; }
        PlayerState State { get; }
        IAudioListModel CurrentAudioList { get; }

        /// <summary>
        /// PlayFromPosition returns nothing, while ChangePosition takes the same two ints but
        /// returns an observable to wait on.
        /// </summary>
        void PlayFromPosition(int chapterNumber, int position);
        IObservable<Unit> InitializeAudioList(IAudioListModel audioList);
        void StopSkipping();
        IObservable<Unit> ChangePosition(int fileIndex, int position);
        IObservable<Unit> JumpListEmptyStream { get; }
        IObservable<Unit> JumpElementAddedStream { get;  }
        IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream { get; }
        void ClearPreviousPositionsList();
        float PlaybackSpeed { get; }
        void ChangePlaybackSpeed(float playbackSpeed);
        void TogglePlaybackState(IAudioListModel audioList);
        void StopAudioService();
        void StartAudioService();
        void ReleaseResource();
        /// <summary>
        /// IsPlaying and IsPlaybackReady are separate checks, both synchronous bools.
        /// </summary>
        bool IsPlaybackReady();
    }
}
