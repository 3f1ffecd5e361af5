/*
 * Keeps one view model per chapter of a single audiobook, keyed by chapter local id, and keeps
 * them in step with download events, chapter refresh notifications and the file being played.
 * LoadChapters fills the dictionary from the publication repository. Taps on a chapter come back
 * as ChapterSelected or ChapterStateActionRequested events, are looked up by id, and become
 * download, stop, remove or playback requests. Every subscription is handled on the UI thread and
 * owned by one CompositeDisposable, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Events.Player;
using Ralmetra.Extensions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Collections;
using Prism.Mvvm;
using static Ralmetra.Events.Player.AudioChaptersViewEvents;

namespace Ralmetra.Player.Toc
{
    public class AudioChapterListModel : BindableBase, IAudioChapterListModel
    {
        /// <summary>
        /// Passed to the remove-file snack together with the chapter id.
        /// </summary>
        private static readonly TimeSpan RevertDelay = TimeSpan.FromMilliseconds(200);
        private readonly IRevertActionHandler _revertActionHandler;
        private readonly IRalmetraPlaybackService _ralmetraPlaybackService;
        private readonly INativeDialogService _dialogService;
        private readonly IAudioDownloadService _audioDownloadService;
        private readonly INetworkDownloadPermissionHandler _downloadPermissionHandler;
        private readonly IPublicationRepository _publicationRepository;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Stays None until LoadChapters runs, and is reset to None on UpdateToLector; while it is
        /// None, OnAudioChapterRefresh does nothing.
        /// </summary>
        private Option<Guid> _audiobookId;
        /// <summary>
        /// The chapter whose IsPlayed flag is set, so SelectCurrentlyPlayedItem can clear that flag
        /// before it marks the next chapter.
        /// </summary>
        private Option<IAudioChapterModel> _currentlyPlayedChapter;
        /// <summary>
        /// Keyed by AudioChapter.LocalId. LoadChapters, the UpdateToLector handler and Dispose
        /// replace the whole dictionary instead of changing it in place.
        /// </summary>
        private IDictionary<Guid, AudioChapterModel> _chapters = new Dictionary<Guid, AudioChapterModel>();

        public AudioChapterListModel(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            var realmFactory = container.Resolve<IRealmFactory>();
            var publicationNotificationService = container.Resolve<IPublicationNotificationService>();
            _revertActionHandler = container.Resolve<IRevertActionHandler>();
            _ralmetraPlaybackService = container.Resolve<IRalmetraPlaybackService>();
            _dialogService = container.Resolve<INativeDialogService>();
            _audioDownloadService = container.Resolve<IAudioDownloadService>();
            _downloadPermissionHandler = container.Resolve<INetworkDownloadPermissionHandler>();
            _publicationRepository = realmFactory.GetRealmRepository<IPublicationRepository>(RealmHolder.Instance);

            // A non-error event passes only in the Finished, DownloadCancel or AddedToQueue state.
            // Any other state gets through only with an error, and OnDownloadStateUpdate handles
            // that error before its switch.
            _audioDownloadService.DownloadEventStream
                .Where(x => x.HasError || x.State == DownloadState.Finished || x.State == DownloadState.DownloadCancel || x.State == DownloadState.AddedToQueue)
                .ObserveOnUI()
                .Subscribe(OnDownloadStateUpdate)
                .DisposeWith(_subscriptions);

            publicationNotificationService.AudioChapterRefreshStream.ObserveOnUI().Subscribe(OnAudioChapterRefresh).DisposeWith(_subscriptions);
            // Moves the IsPlayed mark to the chapter whose FileIndex equals the playing file's
            // Number.
            _ralmetraPlaybackService.FilePlayingStream.ObserveOnUI().Subscribe(audioFile => SelectCurrentlyPlayedItem(audioFile.Number)).DisposeWith(_subscriptions);

            EventsHub.EventsStream<ChapterSelected>().Select(x => x.LocalId).ObserveOnUI().Subscribe(OnChapterSelected).DisposeWith(_subscriptions);
            EventsHub.EventsStream<ChapterStateActionRequested>().ObserveOnUI().Subscribe(async chapter => await OnChapterStateAction(chapter.LocalId))
                .DisposeWith(_subscriptions);

            // Clears all per-audiobook state without raising PropertyChanged, so the list stays
            // empty until LoadChapters runs again.
            EventsHub.EventsStream<AudioUpdateEvents.UpdateToLector>().ObserveOnUI().Subscribe(_ =>
            {
                _audiobookId = Option.None<Guid>();
                _currentlyPlayedChapter = Option.None<IAudioChapterModel>();
                _chapters = new Dictionary<Guid, AudioChapterModel>(0);
            }).DisposeWith(_subscriptions);
        }

        /// <summary>
        /// Ids that are not in the current dictionary are ignored.
        /// </summary>
        private async Task OnChapterStateAction(Guid chapterId)
        {
            await _chapters.Contains(chapterId).MatchSomeAsync(async chapter => await HandleStateAction(chapter));
        }

        private void OnChapterSelected(Guid chapterId)
        {
            _chapters.Contains(chapterId).MatchSome(HandleChapterSelected);
        }

        /// <summary>
        /// Builds a new collection on every read, ordered by FileIndex. The items in it are the
        /// same model instances held in the dictionary.
        /// </summary>
        public IEnumerable<IAudioChapterModel> Chapters => new ObservableCollection<IAudioChapterModel>(_chapters.Values.OrderBy(x => x.AudioChapter.FileIndex));

        /// <summary>
        /// Stores the id at once, then does the work on the UI thread. The queue check runs once
        /// for the whole audiobook and feeds every chapter's DetermineDownloadState. If no
        /// audiobook is found, the previous dictionary stays in place. After a refill, the file
        /// that is playing, if any, is marked again.
        /// </summary>
        public void LoadChapters(Guid audiobookId)
        {
            this.LogDebug("LoadChapters");
            _audiobookId = audiobookId.Some();
            ObservableFactory.CreateUnit(() =>
                {
                    var isInQueue = _audioDownloadService.IsDownloadingPublication(audiobookId);
                    _publicationRepository.GetAudiobookById(audiobookId).MatchSome(audiobook =>
                    {
                        _chapters = audiobook.Chapters.Select(c => new AudioChapterModel(c, c.DetermineDownloadState(isInQueue))).ToDictionary(c => c.AudioChapter.LocalId, c => c);
                        RaisePropertyChanged(nameof(Chapters));
                        _ralmetraPlaybackService.CurrentAudioFile.MatchSome(currentAudioFile => SelectCurrentlyPlayedItem(currentAudioFile.Number));
                    });
                }).RunInUIObserveOnUI()
                .Subscribe();
        }

        /// <summary>
        /// Clears the old chapter's flag first. For example, going from file 3 to file 5 unmarks
        /// chapter 3 and marks chapter 5. If no chapter has the new number, the field becomes None.
        /// </summary>
        private void SelectCurrentlyPlayedItem(int audioFileNumber)
        {
            _currentlyPlayedChapter = _currentlyPlayedChapter.Match(c =>
            {
                c.IsPlayed = false;
                return FindCurrentlyPlayedChapter(audioFileNumber);
            }, () => FindCurrentlyPlayedChapter(audioFileNumber));
        }

        private Option<IAudioChapterModel> FindCurrentlyPlayedChapter(int audioFileNumber)
        {
            var foundAudioFile = Chapters.FirstOrNone(x => x.AudioChapter.FileIndex == audioFileNumber);
            return foundAudioFile.Map(x =>
            {
                x.IsPlayed = true;
                return x;
            });
        }

        /// <summary>
        /// Sets the model to NotPresent. Playback is stopped only when the chapter belongs to the
        /// audiobook in the current list (RemoteId matching AudioId) and its FileIndex equals the
        /// current file's Number. The snack is shown either way.
        /// </summary>
        private void RemoveAudioChapterContent(IAudioChapterModel audioChapterModel)
        {
            audioChapterModel.OnFileRemoved();
            _ralmetraPlaybackService.CurrentAudioList
                .MatchSome(currentAudioList =>
                {
                    if (audioChapterModel.AudioChapter.Audiobook.RemoteId == currentAudioList.AudioId
                        && audioChapterModel.AudioChapter.FileIndex == currentAudioList.CurrentAudioFile.Number)
                    {
                        _ralmetraPlaybackService.Stop();
                    }
                });
            _revertActionHandler.ShowRemoveAudioFileSnack(audioChapterModel.AudioChapter.LocalId, RevertDelay);
        }

        /// <summary>
        /// The order of checks matters. A removed chapter drops to NotPresent, so the next tap on
        /// it reaches CancelRemoveAudioFile before any download can start. A queued chapter is
        /// stopped, and its state then falls back according to its progress.
        /// </summary>
        private async Task HandleStateAction(IAudioChapterModel model)
        {
            if (model.State == DownloadableModelState.AddedToDownloadQueue)
            {
                await PauseDownloadAudioChapter(model.AudioChapter.LocalId);
                model.OnRemovedFromDownloadQueue();
                return;
            }

            if (model.State == DownloadableModelState.Done)
            {
                RemoveAudioChapterContent(model);
                return;
            }

            if (_revertActionHandler.CancelRemoveAudioFile(model.AudioChapter.LocalId))
            {
                return;
            }

            HandleDownloadChapter(model);
        }

        /// <summary>
        /// If the chapter holds an error, a dialog is shown, the error is cleared once the dialog
        /// completes, and no download starts. On Wi-Fi-only permission, the chapter is queued only
        /// when the answer is Allowed; any other answer leaves it as it was. The model is marked
        /// queued before the service is called.
        /// </summary>
        private void HandleDownloadChapter(IAudioChapterModel model)
        {
            model.Error.Match(error =>
            {
                var dialog = MessageDialogModel.Error(StringResources.BookDownloadErrorTitle, error.ToPublicationDownloadError().ErrorMessage(), StringResources.Ok);
                _dialogService.ShowMessage(dialog)
                    .RunInUIObserveOnUI()
                    .Subscribe(_ => model.OnErrorHandled());
            }, () =>
            {
                var publicationId = model.AudioChapter.Audiobook.LocalId;
                if (_downloadPermissionHandler.CheckNetworkPermission(publicationId) == NetworkPermissionState.RestrictedToWifi)
                {
                    var title = model.AudioChapter.Audiobook.Title;
                    _downloadPermissionHandler.AskForPermissionToDownloadOnCurrentNetwork(publicationId, title, true)
                        .RunInUIObserveOnUI()
                        .Where(x => x == NetworkPermissionState.Allowed)
                        .Subscribe(_ =>
                        {
                            model.OnAddedToDownloadQueue();
                            DownloadSingleChapter(model.AudioChapter);
                        });
                }
                else
                {
                    model.OnAddedToDownloadQueue();
                    DownloadSingleChapter(model.AudioChapter);
                }
            });
        }

        private async Task PauseDownloadAudioChapter(Guid audioChapterLocalId)
        {
            await _audioDownloadService.StopDownloadChapter(audioChapterLocalId);
        }

        /// <summary>
        /// The download service identifies the chapter by audiobook local id and file index, not by
        /// chapter id.
        /// </summary>
        private void DownloadSingleChapter(IAudioChapter model)
        {
            _audioDownloadService.DownloadSingleChapter(model.Audiobook.LocalId, model.FileIndex);
        }

        /// <summary>
        /// The Done check only logs. CancelRemoveAudioFile still cancels any pending removal before
        /// playback is requested. Playback and the analytics event are published in every case.
        /// </summary>
        private void HandleChapterSelected(IAudioChapterModel model)
        {
            var audiobook = model.AudioChapter.Audiobook;
            if (model.State == DownloadableModelState.Done)
            {
                this.LogDebug($"Audio chapter with id {model.AudioChapter.LocalId} is downloaded.");
            }

            if (_revertActionHandler.CancelRemoveAudioFile(model.AudioChapter.LocalId))
            {
                this.LogDebug($"Audio chapter with id {model.AudioChapter.LocalId} reverted.");
            }

            DomainEvents.ChapterPlaybackRequested.Publish(model.AudioChapter.LocalId);
            AnalyticsEvents.TocItemNavigationRequested.Publish(audiobook.Title, audiobook.Author,
                audiobook.RemoteId, model.Title);
        }

        /// <summary>
        /// Events for chapters outside the dictionary are ignored. An error takes precedence over
        /// the state. Any state without a case in the switch throws.
        /// </summary>
        private void OnDownloadStateUpdate(DownloadInfo<AudioDownloadError, AudioFileDownloadItem> downloadInfo)
        {
            _chapters.Contains(downloadInfo.LocalId).MatchSome(model =>
            {
                downloadInfo.Error.Match(error => model.OnDownloadError(error), () =>
                {
                    switch (downloadInfo.State)
                    {
                        case DownloadState.AddedToQueue:
                            model.OnAddedToDownloadQueue();
                            break;
                        case DownloadState.Finished:
                            model.OnDownloadFinished();
                            break;
                        case DownloadState.Downloading:
                            break;
                        case DownloadState.DownloadCancel:
                            model.OnRemovedFromDownloadQueue();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
            });
        }

        /// <summary>
        /// Runs UpdateChapterState only when both options hold a value: an audiobook is loaded and
        /// the chapter id is in the dictionary. Otherwise the refresh is dropped.
        /// </summary>
        private void OnAudioChapterRefresh(Guid audioChapterId)
        {
            new Action<Guid, AudioChapterModel>(UpdateChapterState).ToFunc().Some()
                .Apply(_audiobookId)
                .Apply(_chapters.Contains(audioChapterId));
        }

        /// <summary>
        /// The state is recomputed from the chapter itself, told whether this audiobook is among
        /// the ids currently downloading.
        /// </summary>
        private void UpdateChapterState(Guid audiobookId, AudioChapterModel model)
        {
            var isAudiobookOnDownloadQueue = _audioDownloadService.DownloadingAudioId.Contains(audiobookId);
            var newState = model.AudioChapter.DetermineDownloadState(isAudiobookOnDownloadQueue);
            model.UpdateState(newState);
        }

        /// <summary>
        /// Empties the list and notifies bindings so views drop their items, then disposes every
        /// subscription made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _chapters = new Dictionary<Guid, AudioChapterModel>();
            RaisePropertyChanged(nameof(Chapters));
            _subscriptions.Dispose();
        }
    }
}
