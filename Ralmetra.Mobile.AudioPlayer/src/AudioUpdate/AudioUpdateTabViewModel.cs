/*
 * View model for one audio update tab: it shows the update's details (lector name, formatted
 * length, whether a sample exists) and offers two commands. The update command asks for
 * confirmation through the dialog service. On a positive answer it makes the content the default
 * in the repository, stops main playback if it is running, and then emits on
 * RequestAudioUpdateStream. The toggle command creates a fragment player under a lock on first use
 * and subscribes to its state changes to drive IsPlaying. It then either stops the sample or stops
 * main playback and starts the sample. ClearPlayback stops and drops the fragment player and its
 * subscription, so the next toggle resolves a new one.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.Model;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Mobile.AudioPlayer.AudioUpdate
{
    public class AudioUpdateTabViewModel : BaseModel, IAudioUpdateTabViewModel
    {
        /// <summary>
        /// Null until the first toggle, and set back to null by ClearPlayback.
        /// </summary>
        private IFragmentPlaybackService _fragmentPlaybackService;
        private bool _isPlaying;
        /// <summary>
        /// Source of RequestAudioUpdateStream; it emits once for each confirmed update.
        /// </summary>
        private readonly ISubject<Unit> _requestAudioUpdateStream = new Subject<Unit>();
        /// <summary>
        /// Guards only the lazy creation and subscription below; the play and pause calls that
        /// follow run outside the lock.
        /// </summary>
        private readonly object _fragmentPlayerSync = new object();
        /// <summary>
        /// Holds one state subscription at a time: assigning a new Disposable disposes the previous
        /// one, so subscriptions do not pile up after ClearPlayback.
        /// </summary>
        private readonly SerialDisposable _playbackStateSubscription = new SerialDisposable();

        public AudioUpdateTabViewModel(AudioContentDto audioContent, ItemDetails updateDetails)
        {
            AudioContent = audioContent;
            UpdateDetails = updateDetails;
            ToggleFragmentPlaybackCommand = new DelegateCommand(_ => ToggleFragmentPlayback());
            UpdateAudioCommand = new DelegateCommand(_ => UpdateAudio());
        }

        private void UpdateAudio()
        {
            var dialogService = IoCContainer.Instance.Resolve<IDialogService>();
            dialogService.ShowMessageDialog(String.Format(
                    StringResources.ManualUpdateToLectorConfirmation, LectorName),
                    StringResources.Yes, StringResources.No).Subscribe(result =>
            {
                // Any answer other than Positive leaves the repository and playback untouched.
                if (result == DialogResult.Positive)
                {
                    var audioContentRepository =
                        IoCContainer.Instance.Resolve<IAudioContentRepository>();
                    // Runs before OnNext, so subscribers are notified only after the repository
                    // already holds the new default.
                    audioContentRepository.MakeAudioContentDefault(AudioContent, true);

                    var ralmetraService =
                        IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
                    if (ralmetraService.IsPlaying())
                    {
                        ralmetraService.PauseAndSync();
                        ralmetraService.Stop();
                    }

                    // The view model does nothing more itself; the update is left to whoever
                    // subscribes.
                    _requestAudioUpdateStream.OnNext(Unit.Default);
                }
            });
        }

        private void ToggleFragmentPlayback()
        {
            lock (_fragmentPlayerSync)
            {
                if (_fragmentPlaybackService == null)
                {
                    _fragmentPlaybackService = IoCContainer.Instance.Resolve<IFragmentPlaybackService>();
                    // DistinctUntilChanged keeps repeated identical states from setting IsPlaying
                    // again.
                    _playbackStateSubscription.Disposable = _fragmentPlaybackService.StateChangeStream
                        .DistinctUntilChanged()
                        .Subscribe(OnPlaybackStateChanged);
                }
            }

            // A toggle while the sample plays stops and clears it and returns without restarting.
            if (_fragmentPlaybackService.IsPlaying())
            {
                _fragmentPlaybackService.Pause();
                _fragmentPlaybackService.StopAndClear();
                return;
            }

            var audioSampleUrl = UpdateDetails?.AudioSampleUrl;
            // Nothing to play without a sample URL; HasAudioFragment is false in the same case.
            if (audioSampleUrl == null) return;

            var ralmetraService =
                IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
            // Main playback is stopped, including its audio service, before the sample starts.
            // UpdateAudio stops playback without calling StopAudioService.
            if (ralmetraService.IsPlaying())
            {
                ralmetraService.PauseAndSync();
                ralmetraService.Stop();
                ralmetraService.StopAudioService();
            }

            _fragmentPlaybackService.InitializeAudio(audioSampleUrl);
            // IsPlaying is updated through StateChangeStream, not through this subscription.
            _fragmentPlaybackService.Play().Subscribe();
        }

        public AudioContentDto AudioContent { get; }
        public ItemDetails UpdateDetails { get; }

        public string LectorName => UpdateDetails?.AudioLectorName;
        public bool HasAudioFragment => UpdateDetails?.AudioSampleUrl != null;

        public string Length
        {
            get
            {
                // Returns an empty string when there are no details or the duration is zero.
                if (UpdateDetails != null &&
                    UpdateDetails.AudioDuration.Ticks != 0)
                {
                    return GetFormattedAudioLength(UpdateDetails.AudioDuration);
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Seconds are dropped, not rounded: 1:05:30 gives "1h 5 min" and 0:45:59 gives "45 min".
        /// Hours comes from TimeSpan.Hours, which runs 0 to 23, so whole days do not appear in the
        /// text.
        /// </summary>
        private string GetFormattedAudioLength(TimeSpan audioDuration)
        {
            string hoursString = audioDuration.Hours > 0
                ? $"{audioDuration.Hours}h "
                : String.Empty;
            return $"{hoursString}{audioDuration.Minutes} min";
        }

        public ICommand ToggleFragmentPlaybackCommand { get; }
        public ICommand UpdateAudioCommand { get; }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            // Raises PropertyChanged on every set, even when the value is the same; the
            // DistinctUntilChanged upstream filters repeats.
            protected set
            {
                _isPlaying = value;
                RaisePropertyChanged(() => IsPlaying);
            }
        }

        /// <summary>
        /// Calling it with no player only resets the subscription slot.
        /// </summary>
        public void ClearPlayback()
        {
            if (_fragmentPlaybackService != null)
            {
                _fragmentPlaybackService.Pause();
                _fragmentPlaybackService.StopAndClear();
                _fragmentPlaybackService = null;
            }
            // Disposing the old subscription stops a released player's state changes from reaching
            // IsPlaying.
            _playbackStateSubscription.Disposable = Disposable.Empty;
        }

        public IObservable<Unit> RequestAudioUpdateStream => _requestAudioUpdateStream.AsObservable();

        private void OnPlaybackStateChanged(PlayerState playerState)
        {
            // IsPlaying is true whenever the Playing flag is set, even when it is combined with
            // other flags.
            IsPlaying = playerState.HasFlag(PlayerState.Playing);
        }
    }
}
