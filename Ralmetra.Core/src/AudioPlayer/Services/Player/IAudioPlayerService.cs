/*
 * Declares a reactive player service that works on an audio list given to InitializeAudioList. It
 * offers play, pause and stop, seeking, jumps by a period, fast rewind and forward, and moves
 * between files. It also offers volume and speed settings and a list of previous positions. The
 * current PlayerState can be read directly. Observable streams report state changes, errors,
 * requests for files not ready to play, jump-list changes and ended audio.
 */
using System;
using System.Reactive;
using Ralmetra.Core.AudioPlayer.Model;
using ReactiveUI;

namespace Ralmetra.Core.AudioPlayer.Services.Player
{
    public interface IAudioPlayerService : IReactiveObject
    {
        PlayerState State { get; }

        IObservable<PlayerState> StateChangeStream { get; }

        IObservable<Exception> ErrorStream { get; }

        IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream { get; }

        IObservable<Unit> JumpListEmptyStream { get; }

        IObservable<Unit> JumpElementAddedStream { get; }

        void ClearPreviousPositionsList();

        float PlaybackSpeed { get; }

        int ChangePositionRateInSeconds { get; }

        IAudioListModel CurrentAudioList { get; }

        void InitializeAudioList(IAudioListModel audioList);

        void Play();

        void Pause();

        void Stop();

        void PlayFromPosition(int fileNumber, int position);

        void BackToPreviousPosition();

        /// <summary>
        /// Takes a nullable starting position, while the paired SeekToPosition takes no arguments.
        /// </summary>
        void SeekStarted(Nullable<float> oldPosition);

        void SeekToPosition();

        void RequestPreviousFile();

        void RequestNextFile();

        void FastRewind();

        void FastForward();

        void JumpBackward(TimeSpan period);

        void JumpForward(TimeSpan period);

        void StopSkipping();

        bool IsPlaying();

        void SetVolume(float volume);

        void ChangePosition(int fileIndex, int position);

        void ChangePlaybackSpeed(float playbackSpeed);

        void StopAndClear();

        IObservable<long> AudioEndedStream { get; }
    }
}
