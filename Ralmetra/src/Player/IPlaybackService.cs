/*
 * Declares the playback contract that callers use to start, pause, stop, seek and step through an
 * audio list or a single sample, and to read what is loaded. The playing document and audio ids,
 * the current list, the sample and the file are Option values, so any of them may be absent and
 * callers must handle that case. Several requests return IObservable<Unit>, which carries no data
 * and only marks when the request completes or fails. State changes, playing files, jump-list
 * events and requests for files that are not ready are published as separate streams.
 */
using System.Reactive;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Optional;

namespace Ralmetra.Player
{
    public interface IPlaybackService
    {
        Option<Guid> PlayingDocumentId { get; }
        Option<Guid> PlayingAudioId { get; }
        Option<IAudioListModel> CurrentAudioList { get; }
        Option<IAudioSampleModel> CurrentSample { get; }
        void StopOtherThan(Guid publicationId);
        void StopOtherThan(string sampleUrl);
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
        void JumpBackward(TimeSpan period);
        void JumpForward(TimeSpan period);
        /// <summary>
        /// The previous position is an Option&lt;float&gt;, so a seek can begin without a known
        /// starting point.
        /// </summary>
        void SeekStarted(Option<float> oldPosition);
        void SeekToPosition();
        void BackToPreviousPosition();
        IObservable<PlayerState> StateChangeStream { get; }
        PlayerState State { get; }
        /// <summary>
        /// enableJumpBack is false when omitted. This declaration sets no range on chapterNumber or
        /// position.
        /// </summary>
        void PlayFromPosition(int chapterNumber, int position, bool enableJumpBack = false);
        IObservable<Unit> InitializeAudioList(IAudioListModel audioList);
        void StopSkipping();
        IObservable<Unit> ChangePosition(int fileIndex, int position);
        IObservable<Unit> JumpListEmptyStream { get; }
        IObservable<Unit> JumpElementAddedStream { get; }
        IObservable<AudioNotReadyNotification> RequestForNotReadyFileStream { get; }
        void ClearPreviousPositionsList();

        float PlaybackSpeed { get; }

        void TogglePlaybackState(IAudioListModel audioList);

        void StopAudioService();

        void StartAudioService();

        void ReleaseResource();

        bool IsPlaybackReady();

        IObservable<IAudioFileModel> FilePlayingStream { get; }
        void InitSample(IAudioSampleModel sample);
        Option<IAudioFileModel> CurrentAudioFile { get; }
        bool IsAudioEnded();
        bool PlayOnFocusGain { get; }

        void ObserveBluetoothConnection();
        void StopObserveBluetoothConnection();
    }
}
