/*
 * Drives an audiobook player screen from document id to playback. LoadContent reads the document
 * record on the task pool scheduler and asks the content service what audio exists. The result is
 * walked through dialogs and service calls for merge notices, conflict resolution, TTS generation,
 * narrated-version updates and purchase, until a mapping is downloaded and the playback service is
 * initialized with an audio list. While content is loaded, a rebuilt set of local subscriptions
 * tracks playback state, download progress, settings and disk space. Network changes reshape the
 * download queue, and remote book positions are compared with the local one so the user can choose
 * between them. Results return on the UI scheduler, and ClearState resets everything between
 * documents.
 */
using Daltevan.DownloadManager;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Exceptions;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.Settings;
using Ralmetra.Mobile.AudioPlayer.SleepMode;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.ViewModel;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.Playback
{
    /// <summary>
    /// Subclasses decide how load and TTS errors are classified by overriding the three virtual
    /// Check methods; all other behaviour lives here and is driven by the view through the commands
    /// and the navigation callbacks.
    /// </summary>
    public abstract class PlayerViewModel : RxViewModel, IPlayerViewModel
    {
        /// <summary>
        /// Also the tolerance in ShowPositionChoose: a remote position in the same file within this
        /// many seconds of the local one is treated as equal and no dialog is shown.
        /// </summary>
        private const int JumpPeriod = 30; // in secons
        /// <summary>
        /// Sentinel for "no explicit position". GetAudioContent then falls back to the document's
        /// LastAccessPosition, and the reader is opened with its own defaults.
        /// </summary>
        public const int DefaultPosition = -1;

        /// <summary>
        /// Uses the runtime type, so log entries name the concrete subclass rather than this
        /// abstract base.
        /// </summary>
        private string Tag => GetType().ToString();

        private readonly IRalmetraPlaybackService _playback;
        /// <summary>
        /// Resolved from the global container at field initialization, unlike the other services,
        /// which come from the container passed to the constructor.
        /// </summary>
        private readonly IBookRatingController _bookRatingController = IoCContainer.Instance.Resolve<IBookRatingController>();
        private readonly IAudiobookSleepModeService _audioSleepModeService;
        private readonly IPublicationNavigationService _publicationNavigationService;
        private readonly IAudioContentService _audioContentService;
        private readonly IScheduleProvider _scheduleProvider;
        private readonly ILogService _logService;
        private readonly IRalmetraDialogService _dialogService;
        private readonly IAudioFileDownloadService _downloadService;
        private readonly IFileNotificationService _notificationService;
        private readonly IAudiobookSettingsNotificationService _audioSettingsService;
        private readonly IAudioTocService _audioTocService;
        private readonly IBookmarkRepository _bookmarkRepository;
        private readonly IAudioFileProvider _audioFileProvider;
        private readonly IStorageManager _storageManager;
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly ISyncManager _syncManager;
        private readonly IBookPositionService _bookPositionService;
        private readonly ICoverFileDownloadService _coverFileDownloadService;
        private readonly IAudiobookSettingsNotificationController _settingsNotificationController;
        private readonly IAudioPlayerService _audioPlayerService;
        private readonly IBookRatingService _userRatingService;

        /// <summary>
        /// Not-yet-downloaded file the user asked to play. It is kept while the view is hidden so
        /// that OnNavigatedTo can ask for download permission again, and it is cleared once the
        /// file is ready or the dialog is answered.
        /// </summary>
        private IAudioFileModel _requestedFile;
        /// <summary>
        /// Last value passed to LoadContent. Automatic retries, sync reloads and retry dialogs
        /// reuse it instead of taking it as a parameter.
        /// </summary>
        private bool _forcePositionRestore;
        /// <summary>
        /// Mirrors the DownloadWhenWifi setting. The constructor reads its first value, and
        /// OnAudioSettingsChanged updates it later.
        /// </summary>
        private bool _preDownloadFiles;
        /// <summary>
        /// Set when a disk-space warning arrives while the view is hidden; OnNavigatedTo shows the
        /// message and clears it.
        /// </summary>
        private bool _unsufficientDiskSpaceMessage;
        /// <summary>
        /// _isLoading and _isSyncing both block the position-choose dialog. OnNavigatedTo also
        /// re-shows the progress dialog while either is set.
        /// </summary>
        private bool _isLoading;
        private bool _isSyncing;
        /// <summary>
        /// Both flags start as connected, so until the first throttled connectivity notice the code
        /// behaves as if online over Wi-Fi.
        /// </summary>
        private bool _isWifiConnected = true;
        private bool _isNetworkConnected = true;
        /// <summary>
        /// Set by OnAllDownloadsCanceled. While true, SendDownloadRequest downgrades any "download
        /// all files" request to a single file. DownloadMapping resets it for each newly opened
        /// audio.
        /// </summary>
        private bool _allDownloadsCancelled;
        /// <summary>
        /// Number of automatic recoveries already spent on the current load. Zero allows one silent
        /// retry or forced sync before the retry dialog appears; ClearState and the dialog's
        /// positive answer reset it.
        /// </summary>
        private int _loadRetryCount;
        /// <summary>
        /// Index of the file that most recently reported completion, or -1. SendDownloadRequest
        /// uses it to start playback instead of downloading that file again.
        /// </summary>
        private int _lastDownloadedFileIndex = -1;
        private readonly INetworkStateService _networkStateService;
        /// <summary>
        /// Holds the per-load subscriptions. It is replaced rather than reused because a disposed
        /// CompositeDisposable immediately disposes anything added to it later.
        /// </summary>
        private CompositeDisposable _localSubscriptions = new CompositeDisposable();
        /// <summary>
        /// Each SerialDisposable disposes its previous subscription when a new one is assigned, so
        /// repeated calls never stack duplicate listeners.
        /// </summary>
        private readonly SerialDisposable _networkStateSubscription = new SerialDisposable();
        private readonly SerialDisposable _downloadRequestSubscription = new SerialDisposable();
        private readonly SerialDisposable _sleepModeTimerSubscription = new SerialDisposable();
        private readonly IDialogViewProvider _dialogViewProvider;

        /// <summary>
        /// One-shot suppression of the remote-position request after a load, valid until
        /// _dontSyncValidUntil. _isInitialRemotePositionRequest makes the first request use a zero
        /// TimeSpan and later ones one minute.
        /// </summary>
        private bool _dontSyncAfterLoad = false;
        private DateTime _dontSyncValidUntil = DateTime.MaxValue;
        private bool _isInitialRemotePositionRequest = true;

        /// <summary>
        /// Encoded remote position waiting to be offered in the position-choose dialog; null means
        /// nothing is pending.
        /// </summary>
        private long? _remotePosition;
        protected long? RemotePosition
        {
            get { return _remotePosition; }
            private set
            {
                _remotePosition = value;
                // Clearing the value also stops the five-second polling that would show the choose
                // dialog, so every reset of RemotePosition cancels a pending offer.
                if (!_remotePosition.HasValue)
                    _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;
            }
        }

        private readonly SerialDisposable _bookPositionSubcription = new SerialDisposable();
        private readonly SerialDisposable _showPositionChooseDialogSubscription = new SerialDisposable();
        private readonly SerialDisposable _retryDialogSubscription = new SerialDisposable();
        /// <summary>
        /// Emits when the user declines a download or the current file is deleted, telling the view
        /// that playback of that file will not proceed.
        /// </summary>
        private readonly ISubject<Unit> _userNotRequestedDownloadStream = new Subject<Unit>();
        /// <summary>
        /// Fires on every DownloadProgress assignment, including ones that repeat the current
        /// value.
        /// </summary>
        private readonly ISubject<Unit> _downloadStateChangedStream = new Subject<Unit>();

        private IVersionInfo _currentDocument;
        private IVersionInfo _currentAudio;
        private IAudioListModel _audioList;
        private bool _isPlaying;
        private string _coverUrl;
        private int _downloadProgress;
        private int _jumpBackwardPeriod;
        private int _jumpForwardPeriod;
        private TimeSpan _timeToSleep;
        private bool _sleepModeEnabled;

        /// <summary>
        /// The streams subscribed at the end of the constructor are not added to
        /// _localSubscriptions, so ClearState and ClearLocalSubscriptions never remove them.
        /// </summary>
        protected PlayerViewModel(IContainer container)
        {
            _playback = container.Resolve<IRalmetraPlaybackService>();
            _publicationNavigationService = container.Resolve<IPublicationNavigationService>();
            _audioContentService = container.Resolve<IAudioContentService>();
            _scheduleProvider = container.Resolve<IScheduleProvider>();
            _audioFileProvider = container.Resolve<IAudioFileProvider>();
            _storageManager = container.Resolve<IStorageManager>();
            _versionInfoRepository = container.Resolve<IVersionInfoRepository>();
            _syncManager = container.Resolve<ISyncManager>();
            _logService = container.Resolve<ILogService>();
            _dialogService = container.Resolve<IRalmetraDialogService>();
            _downloadService = container.Resolve<IAudioFileDownloadService>();
            _notificationService = container.Resolve<IFileNotificationService>();
            _audioSettingsService = container.Resolve<IAudiobookSettingsNotificationService>();
            _networkStateService = container.Resolve<INetworkStateService>();
            _audioTocService = container.Resolve<IAudioTocService>();
            _bookmarkRepository = container.Resolve<IBookmarkRepository>();
            _dialogViewProvider = container.Resolve<IDialogViewProvider>();
            _bookPositionService = container.Resolve<IBookPositionService>();
            _coverFileDownloadService = container.Resolve<ICoverFileDownloadService>();
            _audioSleepModeService = container.Resolve<IAudiobookSleepModeService>();
            _settingsNotificationController = container.Resolve<IAudiobookSettingsNotificationController>();
            _audioPlayerService = container.Resolve<IAudioPlayerService>();
            _userRatingService = container.Resolve<IBookRatingService>();

            // Both jump periods start at 30 seconds until the first settings value reaches
            // OnAudioSettingsChanged.
            JumpBackwardPeriod = JumpPeriod;
            JumpForwardPeriod = JumpPeriod;
            // 100 means nothing is pending, so ContentDownloaded starts out true.
            DownloadProgress = 100;

            // CanTogglePlayerState always allows execution; the guard for a missing audio list
            // sits inside TogglePlayerState.
            TogglePlayerStateCommand = new DelegateCommand(_ => TogglePlayerState(), _ => CanTogglePlayerState());

            // Progress is reset to 100 before moving to another file so the previous file's bar
            // does not linger; if the new file is not ready, OnRequestForNotReadyFile sets it back
            // to 0.
            NextFileCommand = new DelegateCommand(_ =>
            {
                DownloadProgress = 100;
                _playback.RequestNextFile();
            });

            PreviousFileCommand = new DelegateCommand(_ =>
            {
                DownloadProgress = 100;
                _playback.RequestPreviousFile();
            });

            SeekStartedCommand = new DelegateCommand<float?>(v => _playback.SeekStarted(v));
            SeekEndedCommand = new DelegateCommand(_ => _playback.SeekToPosition());
            // The jump-back button is shown before the playback service moves back, so the view
            // already offers it when the position changes.
            BackToPreviousPositionCommand = new DelegateCommand(_ =>
            {
                ShowJumpBack();
                _playback.BackToPreviousPosition();
            });
            FastForwardCommand = new DelegateCommand(_ => _playback.FastForward());
            FastRewindCommand = new DelegateCommand(_ => _playback.FastRewind());
            // The period is read each time the command runs, so a new skip setting applies to the
            // next jump without rebuilding the command.
            JumpBackwardCommand = new DelegateCommand(_ => _playback.JumpBackward(TimeSpan.FromSeconds(JumpBackwardPeriod)));
            JumpForwardCommand = new DelegateCommand(_ => _playback.JumpForward(TimeSpan.FromSeconds(JumpForwardPeriod)));
            CloseViewCommand = new DelegateCommand(_ => View?.NavigateToParent());
            SwitchToReaderCommand = new DelegateCommand(_ => SwitchToReader());
            ShowTableOfContentCommand = new DelegateCommand(_ => ShowTableOfContent());
            ClearJumpBackListCommand = new DelegateCommand(_ => _playback.ClearPreviousPositionsList());
            AddBookmarkCommand = new DelegateCommand(_ => AddBookmark());
            ShowSettingsCommand = new DelegateCommand(_ => ShowSettings());
            DisableSleepModeCommand = new DelegateCommand(_ => DisableSleepMode());

            // Take(1) reads only the initial DownloadWhenWifi value; later changes come through
            // the AudioConfig subscription in CreateLocalSubscriptions.
            _audioSettingsService.AudioConfig.Take(1).Subscribe(config =>
            {
                _preDownloadFiles = config.DownloadWhenWifi;
            });

            // Entering the Playing state marks the current document unread again, which undoes the
            // read mark set when audio ended.
            _audioPlayerService.StateChangeStream.Where(x => x == PlayerState.Playing)
                .Subscribe(_ => OnAudioStarted());

            // The end-of-audio handler does a synchronous repository read, so it is moved to the
            // task pool scheduler.
            _audioPlayerService.AudioEndedStream
                .ObserveOn(_scheduleProvider.TaskPool)
                .Subscribe(audiobookId =>
                {
                    OnAudioEnded(audiobookId);
                });
        }

        /// <summary>
        /// When an audiobook finishes, the item is marked read, then its stored record is loaded.
        /// The rating dialog is offered only if no other dialog is open and the record allows it.
        /// </summary>
        private void OnAudioEnded(long audiobookId)
        {
            _logService.Debug(Tag, $"Audio ended id={audiobookId}");
            _userRatingService.MarkItemAsRead(audiobookId);

            var versionInfo = _versionInfoRepository.GetById(audiobookId);

            if (!_dialogService.IsDialogShown && versionInfo.CanUserRatingDialogBeShown)
                ShowUserRatingDialog(audiobookId, versionInfo.IconUrl);
        }

        /// <summary>
        /// The "dialog was shown" mark is written right after the dialog is requested, not after it
        /// is answered. A cancelled dialog leaves the rating unset but still counts as shown.
        /// </summary>
        private void ShowUserRatingDialog(long audiobookId, string iconUrl)
        {
            _dialogService.ShowUserRatingDialog(iconUrl)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    if (result.Cancelled)
                        return;
                    _userRatingService.SetUserRating(audiobookId, result.UserRating);
                    _logService.LogEvent(Tag, $"Item with id = {audiobookId} has new user rating {result.UserRating}");
                });

            _userRatingService.SetUserRatingDialogWasShown(audiobookId);
        }

        private void OnAudioStarted()
        {
            _logService.Debug(Tag, $"Audio started id={CurrentDocument.Id}");
            _userRatingService.MarkItemAsUnread(CurrentDocument.Id);
        }

        /// <summary>
        /// Throttle passes on only the last connectivity change after 200 ms of quiet. A Wi-Fi
        /// handover that emits several notices therefore reaches OnNetworkStateChanged once, with
        /// the final state.
        /// </summary>
        private void ListenToNetworkChanges()
        {
            _networkStateSubscription.Disposable = _networkStateService.ConnectivityChangesStream
                .Throttle(TimeSpan.FromMilliseconds(200))
                .Subscribe(OnNetworkStateChanged);
        }

        private void ClearNetworkSubscription()
        {
            _networkStateSubscription.Disposable = Disposable.Empty;
        }

        private void ShowSettings()
        {
            _publicationNavigationService.NavigateToAudioSettings();
        }

        /// <summary>
        /// Needs both a document and an audio. For artificial-voice audio the content service is
        /// first asked whether an update exists; on error the table of contents still opens, with
        /// the update flag false.
        /// </summary>
        private void ShowTableOfContent()
        {
            if (CurrentDocument == null || CurrentAudio == null)
                return;

            if (CurrentAudio.IsArtificialVoice)
            {
                _audioContentService.IsUpdateAvailable(CurrentDocument.DocumentId)
                    .SubscribeOn(_scheduleProvider.TaskPool)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(isUpdate =>
                                {
                                    _publicationNavigationService.NavigateToAudioTocView(CurrentDocument, CurrentAudio, isUpdate);
                                },
                                e =>
                                {
                                    _publicationNavigationService.NavigateToAudioTocView(CurrentDocument, CurrentAudio, false);

                                });
            }
            else _publicationNavigationService.NavigateToAudioTocView(CurrentDocument, CurrentAudio, false);
        }

        private void AddBookmark()
        {
            if (AudioList == null)
                return;

            // Syncing first makes CurrentDocumentPosition reflect the current audio position;
            // without a mapped document position there is nothing to anchor a bookmark to.
            // AddOrRemoveBookmark toggles, so a second tap at the same spot can remove the
            // bookmark.
            _playback.SyncAudioToDocument();

            if (_playback.CurrentDocumentPosition == null)
                return;

            _bookmarkRepository.AddOrRemoveBookmark(
                CurrentDocument,
                _playback.CurrentDocumentPosition,
                CurrentAudio,
                _playback.CurrentAudioPosition,
                AudioList.CurrentAudioFile.Title
                );
        }

        /// <summary>
        /// Without a document the view just closes. Otherwise the order matters: the audio position
        /// is synced into the document while playback still exists, playback is stopped, the reader
        /// position is chosen, and listeners and the download queue are torn down before navigating
        /// and clearing state.
        /// </summary>
        private void SwitchToReader()
        {
            _logService.LogEvent(Tag, "SwitchToReader");
            if (CurrentDocument == null)
            {
                View.CloseView();
                return;
            }

            if (AudioList != null)
                _playback.SyncAudioToDocument();

            _playback.StopAndClear();

            // Fallback when neither playback nor the record has a position: the reader opens at
            // chapter 0, offset 0. A stored LastAccessPosition is decoded into chapter and offset.
            short spineIndex = 0;
            var position = 0;
            if (_playback.CurrentDocumentPosition == null)
            {
                if (CurrentDocument.LastAccessPosition != null)
                {
                    var tuple = EpubPosition.decodePosition(CurrentDocument.LastAccessPosition.Value);
                    position = tuple.position;
                    spineIndex = tuple.chapterIndex;
                }
            }
            else
            {
                position = _playback.CurrentDocumentPosition.position;
                spineIndex = _playback.CurrentDocumentPosition.chapterIndex;
            }

            // Network and sleep-timer listeners are dropped first, so no download or timer
            // reaction runs against the state ClearState is about to wipe.
            ClearNetworkSubscription();
            ClearSleepModeTimerSubscription();

            // The download service is stopped whether emptying the queue succeeds or fails.
            _downloadService.RemoveAllItemsFromQueue()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => StopDownloadService(), e => StopDownloadService());

            NavigateToEpub(spineIndex, position);
            // Passing false clears RemotePosition, which also stops the polling that would re-open
            // the choose dialog.
            HidePositionChoose(false);
            ClearState();
            View?.CloseView();
        }

        private bool CanTogglePlayerState()
        {
            return true;
        }

        private void TogglePlayerState()
        {
            if (_playback.CurrentAudioList == null)
                return;
            _playback.TogglePlaybackState().Subscribe();
        }

        /// <summary>
        /// The setter notifies CanSwitchToReader, which is derived from this value.
        /// </summary>
        public IVersionInfo CurrentDocument
        {
            get { return _currentDocument; }
            private set
            {
                _currentDocument = value;
                RaisePropertyChanged(() => CanSwitchToReader);
            }
        }

        public IVersionInfo CurrentAudio
        {
            get { return _currentAudio; }
            private set
            {
                _currentAudio = value;
                this.RaisePropertyChanged(x => x.CurrentAudio);
            }
        }

        public long? DocumentId => CurrentDocument?.Id;

        public IAudioListModel AudioList
        {
            get { return _audioList; }
            private set
            {
                _audioList = value;
                this.RaisePropertyChanged(x => x.AudioList);
            }
        }

        /// <summary>
        /// A load for a different document first empties the download queue, stops playback and
        /// clears all state. The pipeline reads the record on the task pool, runs GetAudioContent
        /// on that record, and delivers the content info on the UI scheduler to
        /// OnAudioContentResult; any error goes to OnAudioContentError with the original arguments
        /// so a retry can repeat the same call.
        /// </summary>
        public void LoadContent(long documentId, long documentPosition, bool forcePositionRestore)
        {
            if (CurrentDocument != null && documentId != CurrentDocument.Id)
            {
                _downloadService.RemoveAllItemsFromQueue().Subscribe();
                _playback.StopAndClear();
                ClearState();
            }

            // Example: LoadContent(id, -1, true) while audio plays gives a false flag, so
            // ChangeToAudioPosition later keeps the running playback instead of restarting at the
            // stored position.
            if (documentPosition == DefaultPosition && IsPlaying)
            {
                forcePositionRestore = false;
            }

            _logService.LogEvent(Tag, $" LoadContent Start documentId {documentId}");
            _logService.Debug(Tag, $"LoadContent - ShowProgressDialog");
            ShowProgressDialog();

            OpenDocument(documentId)
                .SelectMany(document =>
                    GetAudioContent(document, documentPosition, forcePositionRestore),
                    (lhs, rhs) => new { Document = lhs, Audio = rhs })
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    content => OnAudioContentResult(content.Audio),
                    e => OnAudioContentError(e, documentId, documentPosition)
                );
        }

        /// <summary>
        /// Setting _isLoading also blocks the position-choose dialog until HideProgressDialog runs.
        /// </summary>
        private void ShowProgressDialog()
        {
            _logService.Debug(Tag, $"ShowProgressDialog");
            _isLoading = true;
            ShowDialog(() => _dialogService.ShowProgressDialog(StringResources.LoadAudioDialogTitle, StringResources.LoadAudioDialogContent));
        }

        /// <summary>
        /// Errors are sorted in order. A duplicate subscription triggers one forced sync and
        /// reload, then the normal error path. Content still in preparation gets its own message
        /// and the reader. Anything else goes to the normal path; an EmptyAudioTocException sets
        /// the retry count to 1, so HandleLoadAudioContentError skips the silent reload and shows
        /// the retry dialog at once.
        /// </summary>
        private void OnAudioContentError(Exception exception, long documentId, long documentPosition)
        {
            _logService.Warning(Tag, exception.Message);
            if (CheckForDupplicateSubscription(exception))
            {
                if (_loadRetryCount == 0)
                {
                    _loadRetryCount++;
                    ForceSync(documentId, documentPosition);
                    return;
                }

                _logService.BlackBox(exception);
                HandleLoadAudioContentError(documentId, documentPosition);
            }
            else if (CheckForAudioContentInPreparation(exception))
            {
                OnAudioContentInPreparation();
            }
            else
            {
                if (exception is EmptyAudioTocException)
                    _loadRetryCount = 1;

                _logService.BlackBox(exception);
                HandleLoadAudioContentError(documentId, documentPosition);
            }
        }

        /// <summary>
        /// After the message is dismissed the reader opens with default position, or the view only
        /// closes for non-EPUB documents.
        /// </summary>
        private void OnAudioContentInPreparation()
        {
            _logService.Debug(Tag, "OnAudioContentInPreparation - HideProgressDialog()");
            HideProgressDialog();
            ShowDialog(() =>
            {
                _dialogService.ShowMessageDialog(StringResources.AudioContentInPreparationError, StringResources.Ok)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(_ => NavigateToEpub());
            });
        }

        /// <summary>
        /// These three hooks return false here, so without an override every error takes the
        /// generic path and a TTS failure is never treated as a daily limit.
        /// </summary>
        protected virtual bool CheckForAudioContentInPreparation(Exception exception)
        {
            return false;
        }

        protected virtual bool CheckForDupplicateSubscription(Exception exception)
        {
            return false;
        }

        protected virtual bool CheckTtsGenerationLimit(Exception exception)
        {
            return false;
        }

        /// <summary>
        /// _isSyncing keeps the position dialog away and keeps the progress dialog shown on return
        /// to the view. A sync failure goes back into OnAudioContentError with the same ids; a
        /// successful sync reloads through OnSyncFinished.
        /// </summary>
        protected void ForceSync(long documentId, long documentPosition)
        {
            _isSyncing = true;
            WaitForSyncToFinish()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    _ => OnSyncFinished(documentId, documentPosition),
                    e =>
                    {
                        _isSyncing = false;
                        OnAudioContentError(e, documentId, documentPosition);
                    });
        }

        private void OnSyncFinished(long documentId, long documentPosition)
        {
            _isSyncing = false;
            LoadContent(documentId, documentPosition, _forcePositionRestore);
        }

        private IObservable<Unit> WaitForSyncToFinish()
        {
            // UpdateAll and WaitForSyncEnd block the subscribing thread, which is why ForceSync
            // subscribes on the task pool. One value is emitted once the wait returns, followed by
            // completion.
            return Observable.Create<Unit>(obs =>
            {
                _syncManager.UpdateAll();
                _syncManager.WaitForSyncEnd();
                obs.OnNext(Unit.Default);
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        private void HandleLoadAudioContentError(long documentId, long documentPosition)
        {
            // When the view is hidden or gone, nothing more happens, so no retry or dialog appears
            // behind the user's back.
            if (View == null || !View.IsVisible)
                return;

            _logService.Debug(Tag, "HandleLoadAudioContentError - HideProgressDialog()");
            HideProgressDialog();

            // Offline takes precedence over retry: only the network message is shown.
            if (!_isNetworkConnected)
            {
                ShowNetworkDisconnectedMessage();
                return;
            }

            // The first failure of a load retries silently once with the same arguments; a second
            // failure falls through to the retry dialog.
            if (_loadRetryCount == 0)
            {
                _loadRetryCount++;
                LoadContent(documentId, documentPosition, _forcePositionRestore);
                return;
            }

            // Positive resets the retry budget and reloads. Negative opens the reader: at its
            // defaults for DefaultPosition, otherwise at the decoded chapter and offset of the
            // requested position. An error from the dialog closes the view.
            ShowDialog(() =>
            {
                _retryDialogSubscription.Disposable =
                    _dialogService.ShowMessageDialog(StringResources.LoadAudioErrorDialogContent,
                        StringResources.LoadAudioErrorPositiveAction, StringResources.LoadAudioErrorNegativeAction)
                        .Subscribe(res =>
                                    {
                                        if (res == DialogResult.Positive)
                                        {
                                            _loadRetryCount = 0;
                                            LoadContent(documentId, documentPosition, _forcePositionRestore);
                                        }
                                        else
                                        {
                                            if (documentPosition == DefaultPosition)
                                            {
                                                NavigateToEpub();
                                            }
                                            else
                                            {
                                                var pos = EpubPosition.decodePosition(documentPosition);
                                                NavigateToEpub(pos.chapterIndex, pos.position);
                                            }
                                        }
                                    },
                                    e => View?.CloseView());
            });
        }

        /// <summary>
        /// AsObservable hides the subjects so subscribers cannot push values into them.
        /// </summary>
        public IObservable<Unit> UserNotRequestedDownloadStream => _userNotRequestedDownloadStream.AsObservable();

        public IObservable<Unit> DownloadStateChangedStream => _downloadStateChangedStream.AsObservable();

        public bool CanSwitchToReader => CurrentDocument != null && CurrentDocument.IsEpub;

        /// <summary>
        /// Matches when the loaded audio has the same DocumentId, or when the playback service
        /// reports it is already set up with that audio.
        /// </summary>
        public bool IsInitializedWithAudio(IVersionInfo audio)
        {
            return CurrentAudio?.DocumentId == audio.DocumentId || _playback.IsInitializedWithAudio(audio);
        }

        public void HideProgressDialog()
        {
            _logService.Debug(Tag, $"HideProgressDialog");
            _isLoading = false;
            _dialogService.HideProgressDialog();
        }

        private IObservable<IAudioContentInfo> GetAudioContent(IVersionInfo document, long documentPosition, bool forcePositionRestore)
        {
            _logService.LogEvent(Tag,
                $" GetAudioContent Start document docId: {document?.DocumentId}");
            // Runs inside LoadContent's chain, so on the task pool. It stores the restore flag,
            // makes the document current and switches its in-memory presentation mode to audio
            // before any content is known.
            _forcePositionRestore = forcePositionRestore;
            CurrentDocument = document;
            CurrentDocument.PresentationMode = PresentationMode.Audio;
            var lastAccessPosition = document.LastAccessPosition;
            EpubPosition position = null;
            // Example: documentPosition -1 with no LastAccessPosition leaves position null, so the
            // chapter comparison below cannot stop playback and a forced restore only pauses.
            if (documentPosition == DefaultPosition)
            {
                if (lastAccessPosition != null)
                {
                    position = EpubPosition.decodePosition(lastAccessPosition.Value);
                }
            }
            else
            {
                position = EpubPosition.decodePosition(documentPosition);
            }

            if (AudioList != null)
            {
                _playback.SyncAudioToDocument();
            }

            // Playback is stopped only for a forced restore to another chapter while playing; any
            // other forced restore pauses so the later position change does not race running
            // audio.
            if (_playback.CurrentDocumentPosition != null && IsPlaying && _forcePositionRestore &&
                position != null && position.chapterIndex != _playback.CurrentDocumentPosition.chapterIndex)
            {
                _playback.Stop();
            }
            else if(_forcePositionRestore)
            {
                _playback.Pause();
            }

            var coverPath = _audioFileProvider.GetCoverPath(document);
            var localPath = coverPath.Replace("file://", "");

            // A local file wins. Otherwise the remote URL is shown directly and a download to the
            // local path is queued so later loads find the file. With neither, HasCover is false.
            if (_storageManager.FileExists(localPath))
            {
                HasCover = true;
                CoverUrl = coverPath;
            }
            else if (!string.IsNullOrEmpty(document.CoverUrl))
            {
                HasCover = true;
                CoverUrl = document.CoverUrl;
                _coverFileDownloadService.Enqueue(document.CoverUrl, localPath);
            }
            else
            {
                HasCover = false;
                CoverUrl = null;
            }

            return _audioContentService.GetAudioContent(document);
        }

        public bool HasCover { get; private set; }

        private void OnAudioContentResult(IAudioContentInfo audioContent)
        {
            // Checks run in order: no usable content, a merged narrated version that needs a
            // notice, an artificial-voice conflict to resolve, and finally the normal load path.
            if (audioContent == null || !audioContent.HasAvailableAudioContent)
            {
                NoAvailableAudioContent();
            }
            else if (!audioContent.AudioContentDto.IsArtificial && audioContent.AudioContentDto.SynchrobookRequireNotification)
            {
                ShowSychrobookMergedMessge(audioContent);
            }
            else if (audioContent.AudioContentDto.IsArtificial && audioContent.HasSynchrobookConflict)
            {
                SolveSynchrobookConflict(audioContent);
            }
            else
            {
                LoadAudioContent(audioContent);
            }
        }

        private void SolveSynchrobookConflict(IAudioContentInfo audioContent)
        {
            // The DTO's conflict flag is cleared before the service is told, and the flow goes
            // straight to CheckForUpdate rather than through LoadAudioContent.
            audioContent.AudioContentDto.SynchrobookConfilict = false;
            _audioContentService.OnSynchrobookConflictSolved(audioContent.AudioContentDto)
                                .Subscribe(_ => CheckForUpdate(audioContent));
        }

        private void ShowSychrobookMergedMessge(IAudioContentInfo audioContent)
        {
            _logService.Debug(Tag, "ShowSychrobookMergedMessge - HideProgressDialog()");
            HideProgressDialog();
            ShowDialog(() =>
            {
                // A missing audio name falls back to an empty string so the format still succeeds.
                var mergedMessge = string.Format(StringResources.Synchrobook_Megred_During_Synchronization, audioContent.Audio?.DocumentName ?? string.Empty);
                // Once the message is acknowledged and the service records it, the progress dialog
                // returns and loading continues through LoadAudioContent.
                _dialogService.ShowMessageDialog(mergedMessge, StringResources.Ok)
                                .SelectMany(_ => _audioContentService.OnSynchrobookMergedMessageShown(audioContent.AudioContentDto))
                                .SubscribeOn(_scheduleProvider.UiScheduler)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(_ =>
                                {
                                    _logService.Debug(Tag, "ShowSychrobookMergedMessge - OnSynchrobookMergedMessageShown - ShowProgressDialog");
                                    ShowProgressDialog();
                                    LoadAudioContent(audioContent);
                                });
            });
        }

        private void LoadAudioContent(IAudioContentInfo audioContent)
        {
            // Branches in order: TTS still needed (already waiting, or offer generation);
            // artificial audio not checked for updates in over a day (check when online, else
            // open); no audio yet (forced update or purchase); audio that needs to be marked
            // updated; otherwise open directly.
            if (audioContent.AudioContentDto.NeedsGeneration)
            {
                if (audioContent.AudioContentDto.WaitingForAudioGeneration)
                    UserIsAlreadyWaitingForAudioGeneration();
                else
                    GenerateTts();
            }
            else if (audioContent.Audio != null && audioContent.AudioContentDto.IsArtificial &&
                     DateTime.Now.Subtract(audioContent.AudioContentDto.LastUpdateCheckDateTime).TotalDays > 1)
            {
                // TotalDays > 1 needs strictly more than 24 hours: a check 30 hours ago qualifies,
                // one 20 hours ago does not.
                if (_isNetworkConnected)
                    CheckForUpdate(audioContent);
                else
                    OpenAudioConent(audioContent);
            }
            else if (audioContent.Audio == null)
            {
                // Without an audio version, ForceManualUpdate switches to the narrated version;
                // otherwise the content is bought, and BuyAudio supplies the audio to open.
                if (audioContent.AudioContentDto.ForceManualUpdate)
                    UpdateToLector(audioContent);
                else BuyAudioContent(audioContent);
            }
            else if (audioContent.Audio != null && audioContent.AudioContentDto.ForceManualUpdate)
            {
                MarkAudioAsUpdated(audioContent);
            }
            else
            {
                OpenAudioConent(audioContent);
            }
        }

        private void UserIsAlreadyWaitingForAudioGeneration()
        {
            _logService.Debug(Tag, "UserIsAlreadyWaitingForAudioGeneration - HideProgressDialog()");
            HideProgressDialog();
            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(StringResources.GenerateTTSInProgress, StringResources.Ok)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(result => NavigateToEpub());
            });
        }

        private void GenerateTts()
        {
            _logService.Debug(Tag, "GenerateTts - HideProgressDialog()");
            HideProgressDialog();
            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(StringResources.GenerateTTSConfirmation, 
                                                StringResources.Yes, StringResources.No)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .SubscribeOn(_scheduleProvider.UiScheduler)
                                .Subscribe(result => 
                                {
                                    // Negative returns to the reader. Any other result requests
                                    // generation for the current document's DocumentId.
                                    if (result == DialogResult.Negative)
                                    {
                                        NavigateToEpub();
                                    }
                                    else
                                    {
                                        RequestTtsGeneration(CurrentDocument?.DocumentId);
                                    }
                                });
            });
        }

        private void RequestTtsGeneration(long? documentId)
        {
            _logService.Debug(Tag, $"RequestTtsGeneration - ShowProgressDialog");
            ShowProgressDialog();
            // The progress dialog is shown before the id check, and the request runs on the task
            // pool with its result observed on the UI scheduler.
            if (!documentId.HasValue)
                return;

            _audioContentService.RequestTtsGeneration(documentId.Value)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .Subscribe(result => OnRequestTtsResult(result, documentId.Value),
                            e => OnRequestTtsError(e, documentId.Value));
        }

        private void OnRequestTtsError(Exception exception, long documentId)
        {
            _logService.BlackBox(exception, $"OnRequestTtsError for document Id:{documentId}");
            // The subclass hook decides whether the failure is the daily TTS limit, which only
            // informs and returns to the reader; other failures offer Retry, which calls this
            // request path again.
            var ttsDailyLimit = CheckTtsGenerationLimit(exception);
            _logService.Debug(Tag, "OnRequestTtsError - HideProgressDialog()");
            HideProgressDialog();
            if (ttsDailyLimit)
            {
                ShowDialog(()=> 
                {
                    _dialogService.ShowMessageDialog(StringResources.GenerateTTSDailyLimitReach, StringResources.Ok)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(result => NavigateToEpub());
                });
            }
            else
            {
                ShowDialog(()=> 
                {
                    _dialogService.ShowMessageDialog(StringResources.GenerateTTSError, StringResources.Retry, StringResources.Cancel)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(result => 
                                {
                                    if (result == DialogResult.Positive)
                                        RequestTtsGeneration(documentId);
                                    else
                                        NavigateToEpub();
                                });
                });
            }
        }

        private void NavigateToEpub(short spineIndex = -1, int positionInChapter = -1)
        {
            // Chapter and offset of -1 are passed through and left to the reader to interpret.
            // Non-EPUB documents only close the view.
            if (CurrentDocument.IsEpub)
            {
                _publicationNavigationService.NavigateToReaderView(CurrentDocument, spineIndex, positionInChapter);
            }

            View?.CloseView();
        }

        private void OnRequestTtsResult(GenerteTtsResult result, long documentId)
        {
            _logService.Debug(Tag, "OnRequestTtsResult - HideProgressDialog()");
            HideProgressDialog();
            // Ready content reloads the same document at its default position. InProgress informs
            // and returns to the reader. Any other result only hides the progress dialog.
            if (result == GenerteTtsResult.IsReadyToDownload)
            {
                LoadContent(documentId, DefaultPosition, _forcePositionRestore);
            }
            else if (result == GenerteTtsResult.InProgress)
            {
                ShowDialog(() => _dialogService.ShowMessageDialog(
                                StringResources.GenerateTTSProcessBegin,
                                StringResources.Ok
                            )
                            .ObserveOn(_scheduleProvider.UiScheduler)
                            .SubscribeOn(_scheduleProvider.UiScheduler)
                            .Subscribe(_ => NavigateToEpub()));
            }
        }

        private void MarkAudioAsUpdated(IAudioContentInfo audioContent)
        {
            // Marks the content updated on the service, then opens it; failures go to the mapping
            // error handler.
            _audioContentService.MarkAudioAsUpdated(audioContent.AudioContentDto)
                                .SubscribeOn(_scheduleProvider.TaskPool)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(_ => OpenAudioConent(audioContent), OnMappingDownloadedError);
        }

        private void BuyAudioContent(IAudioContentInfo audioContent)
        {
            _audioContentService.BuyAudio(audioContent.AudioContentDto)
                                .SubscribeOn(_scheduleProvider.TaskPool)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(audioVersion =>
                                {
                                    // The bought version is written into the content info before
                                    // opening, so DownloadMapping receives a non-null audio.
                                    audioContent.Audio = audioVersion;
                                    OpenAudioConent(audioContent);
                                },
                                e => OnAudioContentError(e, CurrentDocument.Id, DefaultPosition));
        }

        private void OpenAudioConent(IAudioContentInfo audioContent)
        {
            // DownloadMapping is called on the current thread, so CurrentAudio is set immediately;
            // only the mapping download itself waits for the subscription on the task pool.
            DownloadMapping(audioContent.Audio)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => OnMappingDownloaded(), OnMappingDownloadedError);
        }

        private void CheckForUpdate(IAudioContentInfo audioContent)
        {
            // A failed update check is not treated as an error: the existing content simply opens.
            _audioContentService.CheckIfLectorVersionIsAvailable(audioContent.AudioContentDto, CurrentDocument)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(lector => OnCheckLectorVersionResult(audioContent, lector),
                _ => OpenAudioConent(audioContent));
        }

        private void NoAvailableAudioContent()
        {
            _logService.Debug(Tag, "NoAvailableAudioContent - HideProgressDialog()");
            HideProgressDialog();
            ShowDialog(()=> {
                _dialogService.ShowMessageDialog(StringResources.NoAudioContentIsAvailable, StringResources.Ok)
                    .SubscribeOn(_scheduleProvider.UiScheduler)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(_ => NavigateToEpub());
            });
        }

        private void OnCheckLectorVersionResult(IAudioContentInfo audioContent, IAudioContentInfo lector)
        {
            // With no narrated version, the existing content opens. Otherwise the user is asked,
            // and the service records that the offer was presented before the answer is acted on.
            if (!lector.HasAvailableAudioContent)
            {
                OpenAudioConent(audioContent);
            }
            else
            {
                ShowDialog(()=>
                {
                    _dialogService.ShowMessageDialog(StringResources.UpdateToLectorIsAvailable,
                                                    StringResources.Yes, StringResources.No)
                                .SelectMany(result => _audioContentService.LectorUpdateWasPresentedToUser(lector.AudioContentDto), 
                                (lhs, rhs) => lhs)
                                .Subscribe(result =>
                                {
                                    if (result == DialogResult.Positive)
                                    {
                                        // Accepting while offline shows a toast and falls back to
                                        // the existing content. Declining shows the
                                        // can-update-later note before opening it.
                                        if (!_isNetworkConnected)
                                        {
                                            _dialogService.ShowToast(StringResources.no_net);
                                            OpenAudioConent(audioContent);
                                        }
                                        else UpdateToLector(lector);
                                    }
                                    else
                                        ShowUserCanUpdateLaterDialog(audioContent);
                                });
                });
            }
        }

        private void ShowUserCanUpdateLaterDialog(IAudioContentInfo audioContent)
        {
            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(() =>_dialogViewProvider.UpdateToLectorDialogView, StringResources.close)
                                .Subscribe(_ => OpenAudioConent(audioContent));
            });
        }

        private void UpdateToLector(IAudioContentInfo lector)
        {
            // Playback is paused with sync and stopped before switching, so the current position
            // is saved against the old audio.
            if (_playback.IsPlaying())
            {
                _playback.PauseAndSync();
                _playback.Stop();
            }
            // File indexes of the old audio mean nothing for the new one, so the last-downloaded
            // marker is reset.
            _lastDownloadedFileIndex = -1;

            // After the switch, the narrated version is bought and opened. The result is observed
            // on the task pool, not the UI scheduler.
            _audioContentService.UpdateToLector(lector)
                                .SubscribeOn(_scheduleProvider.TaskPool)
                                .ObserveOn(_scheduleProvider.TaskPool)
                                .Subscribe(_ => BuyAudioContent(lector),
                                            e => OnAudioContentError(e, CurrentDocument.Id, DefaultPosition));
        }

        private IObservable<Unit> DownloadMapping(IVersionInfo audio)
        {
            _logService.Debug(Tag, $"OnAudioContentReady Start");
            // Each newly opened audio starts with downloads allowed again, even after an earlier
            // cancel-all.
            CurrentAudio = audio;
            _allDownloadsCancelled = false;

            _logService.Debug(Tag, $"Load Mapping Start");
            return _audioContentService.DownloadMapping(audio, CurrentDocument);
        }

        private IObservable<IVersionInfo> OpenDocument(long documentId)
        {
            return Observable.Create<IVersionInfo>(obs =>
            {
                _logService.Debug(Tag, $"OpenDocument Start");
                // The synchronous repository read is wrapped so it runs where the chain is
                // subscribed. It emits exactly one value, which may be whatever GetById returns
                // for an unknown id, then completes.
                var document = _versionInfoRepository.GetById(documentId);
                obs.OnNext(document);
                _logService.Debug(Tag, $"OpenDocument End");
                obs.OnCompleted();
                return Disposable.Empty;
            });
        }

        public ICommand TogglePlayerStateCommand { get; }
        public ICommand NextFileCommand { get; }
        public ICommand PreviousFileCommand { get; }
        public ICommand SeekStartedCommand { get; }
        public ICommand SeekEndedCommand { get; }
        public ICommand BackToPreviousPositionCommand { get; }

        public ICommand FastRewindCommand { get; }
        public ICommand FastForwardCommand { get; }

        public ICommand JumpBackwardCommand { get; }
        public ICommand JumpForwardCommand { get; }

        public ICommand SwitchToReaderCommand { get; }
        public ICommand ShowTableOfContentCommand { get; }

        public ICommand AddBookmarkCommand { get; }

        public ICommand ShowSettingsCommand { get; }

        public ICommand DisableSleepModeCommand { get; }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            private set
            {
                if (_isPlaying == value)
                    return;
                _isPlaying = value;
                this.RaisePropertyChanged(x => x.IsPlaying);
            }
        }

        public string CoverUrl
        {
            get { return _coverUrl; }
            private set
            {
                if (_coverUrl == value)
                    return;

                _coverUrl = value;
                this.RaisePropertyChanged(x => x.CoverUrl);
            }
        }

        public IObservable<PlayerState> PlaybackStream => _playback.StateChangeStream;

        public ICommand CloseViewCommand { get; }

        public ICommand ClearJumpBackListCommand { get; }

        public IPlayerView View { get; set; }

        private void OnMappingDownloadedError(Exception exception)
        {
            _logService.Warning(Tag, exception.Message);
            _logService.BlackBox(exception);
            // The retry and reader fallback use the playback service's encoded position when it
            // has one, so a failed mapping download reopens where listening stopped.
            long documentPosition = DefaultPosition;

            if(_playback.EncodedDocumentPosition != null)
            {
                documentPosition = _playback.EncodedDocumentPosition.Value;
            }

            HandleLoadAudioContentError(CurrentDocument.Id, documentPosition);
        }

        private void OnMappingDownloaded()
        {
            _logService.Debug(Tag, $"OnMappingRetrieved Start");
            if (CurrentDocument == null || CurrentAudio == null)
            {
                return;
            }

            // For EPUBs, the record's linked audiobook and presentation mode are corrected and
            // saved only when they differ, so an unchanged record is not written again.
            if (CurrentDocument.IsEpub && CurrentDocument.LinkedAudiobookVersionId != CurrentAudio.Id)
            {
                CurrentDocument.UpdateLinkedAudiobook(CurrentAudio);
                _versionInfoRepository.Save(CurrentDocument);
            }

            if (CurrentDocument.IsEpub && CurrentDocument.PresentationMode == PresentationMode.Ebook)
            {
                CurrentDocument.PresentationMode = PresentationMode.Audio;
                _versionInfoRepository.Save(CurrentDocument);
            }

            // When the existing list already belongs to this document and audio, only the books
            // info is reinitialized and the list is reused. Otherwise a new list is created after
            // initialization. Both paths end in OnAudioListCreated.
            if (AudioList != null && AudioList.Id == CurrentDocument.Id && AudioList.AudioId == CurrentAudio?.DocumentId)
            {
                _logService.LogEvent(Tag, $"OnMappingDownloaded - InitializeBooksInfo(document:{CurrentDocument?.DocumentId},audio:{CurrentAudio?.DocumentId})");

                _playback.InitializeBooksInfo(CurrentDocument, CurrentAudio)
                            .SubscribeOn(_scheduleProvider.TaskPool)
                            .ObserveOn(_scheduleProvider.UiScheduler)
                            .Subscribe(_ => OnAudioListCreated(AudioList), e => OnAudioListCreatedError(e));
            }
            else
            {
                _logService.LogEvent(Tag, $"OnMappingDownloaded - InitializeBooksInfo(document:{CurrentDocument?.DocumentId},audio:{CurrentAudio?.DocumentId})");

                _playback.InitializeBooksInfo(CurrentDocument, CurrentAudio)
                            .SelectMany(_ => _audioContentService.CreateAudioList(CurrentDocument, CurrentAudio))
                            .SubscribeOn(_scheduleProvider.TaskPool)
                            .ObserveOn(_scheduleProvider.UiScheduler)
                            .Subscribe(OnAudioListCreated, e => OnAudioListCreatedError(e));
            }
        }

        private void OnAudioListCreatedError(Exception e)
        {
            _logService.BlackBox(e, $"CurrentDocument DocId = {CurrentDocument?.DocumentId} Audio DocId = {CurrentAudio?.DocumentId}");

            // Without a document or a playback position there is no state to retry from, so the
            // view closes.
            if (CurrentDocument == null || _playback.EncodedDocumentPosition == null)
            {
                View.CloseView();
                return;
            }

            OnAudioContentError(e, CurrentDocument.Id, _playback.EncodedDocumentPosition.Value);
        }

        private void OnAudioListCreated(IAudioListModel audioList)
        {
            _logService.Debug(Tag, $"OnAudioListCreated Start");

            // Local subscriptions are created first so that state and download notifications
            // caused by initialization are observed; the remote position is requested before the
            // local position is applied.
            CreateLocalSubscriptions();

            GetRemotePosition();

            ChangeToAudioPosition(audioList, _playback.CurrentAudioPosition);
            _logService.Debug(Tag, $"OnAudioListCreated End");
        }

        private void GetRemotePosition()
        {
            // No remote position is fetched while audio plays, which keeps the choose dialog from
            // interrupting listening.
            if (CurrentDocument == null || CurrentAudio == null || _playback.IsPlaying())
                return;

            // The suppression flag is consumed by the first check. Example:
            // DontSyncAfterLoad(true, now + 10 s) makes a load 5 s later skip the request; a load
            // 20 s later clears the flag and requests anyway.
            if (_dontSyncAfterLoad)
            {
                _dontSyncAfterLoad = false;

                if (_dontSyncValidUntil > DateTime.Now)
                {
                    _dontSyncValidUntil = DateTime.MaxValue;
                    return;
                }
            }

            // Without an encoded local position, -1 is sent; the TimeSpan is zero only for the
            // first request after ClearState.
            _bookPositionService.GetRemotePosition(
                CurrentDocument.Id,
                _playback.EncodedDocumentPosition ?? -1L,
                _isInitialRemotePositionRequest ? TimeSpan.Zero : TimeSpan.FromMinutes(1));

            _isInitialRemotePositionRequest = false;
        }

        private void CreateLocalSubscriptions()
        {
            _logService.Debug(Tag, $"CreateLocalSubscriptions start");
            // Every call starts from an empty set, so calling it repeatedly never duplicates
            // handlers.
            ClearLocalSubscriptions();

            // DistinctUntilChanged keeps repeated identical states from re-setting IsPlaying.
            _localSubscriptions.Add(
                _playback.StateChangeStream
                    .DistinctUntilChanged()
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(state => IsPlaying = state.HasFlag(PlayerState.Playing)));

            _localSubscriptions.Add(_playback.JumpElementAddedStream.ObserveOn(_scheduleProvider.UiScheduler).Subscribe(_ =>
            {
                ShowJumpBack();
            }));

            _localSubscriptions.Add(_playback.JumpListEmptyStream.ObserveOn(_scheduleProvider.UiScheduler).Subscribe(_ =>
            {
                HideJumpBack();
            }));

            // Throttle collapses rapid skips over not-ready files into one handling of the last
            // request after 300 ms of quiet.
            _localSubscriptions.Add(_playback.RequestForNotReadyFileStream
                 .Throttle(TimeSpan.FromMilliseconds(300))
                 .ObserveOn(_scheduleProvider.UiScheduler)
                 .SubscribeOn(_scheduleProvider.TaskPool)
                 .Subscribe(OnRequestForNotReadyFile));

            // Only notices for the loaded audio and its current file pass, so progress from
            // background downloads of other files never moves the bar.
            _localSubscriptions.Add(_notificationService.AudioFilesDownloadNotificationStream
                .Where(x => CurrentAudio != null && AudioList != null && AudioList.CurrentAudioFile != null && x != null && x.AudioBookId == CurrentAudio.DocumentId && x.FileIndex == AudioList.CurrentAudioFile.Number)
                .DistinctUntilChanged()
                .Subscribe(OnDownloadItemChanged));

            // Fires when the list's current file changes, but only files already ready for
            // playback are forwarded.
            _localSubscriptions.Add(
                this.ObservableFor(x => x.AudioList.CurrentAudioFile, false, true)
                    .Where(x => x.IsReadyToPlayback)
                    .Subscribe(OnAudioFileChanged));

            _localSubscriptions.Add(
                _audioSettingsService.AudioConfig.Subscribe(OnAudioSettingsChanged));

            _localSubscriptions.Add(
                _notificationService.UnsufficientDiskSpaceStream
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(_ => OnUnsufficientDiskSpace()));

            // Deleting the current file is reported to the view as a download the user did not
            // request.
            _localSubscriptions.Add(_notificationService.AudioFileDeleteNotificationStream
                .Where(x => x.AudioBookId == CurrentAudio.DocumentId && x.FileIndex == AudioList.CurrentAudioFile.Number)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => _userNotRequestedDownloadStream.OnNext(Unit.Default)));

            _logService.Debug(Tag, $"CreateLocalSubscriptions end");
        }

        private void ClearLocalSubscriptions()
        {
            // Disposing first ends every handler; a fresh instance is then created because a
            // disposed composite disposes anything added later.
            if (_localSubscriptions != null)
            {
                _localSubscriptions.Dispose();
                _localSubscriptions = null;
            }

            _localSubscriptions = new CompositeDisposable();
        }

        private void OnUnsufficientDiskSpace()
        {
            // The warning is deferred while the view is hidden and shown by OnNavigatedTo.
            if (View == null || !View.IsVisible)
            {
                _unsufficientDiskSpaceMessage = true;
            }
            else
            {
                ShowUnsufficientDiskSpaceMessage();
            }
        }

        private void OnNetworkStateChanged(ConnectivityStateChangeNotification networkState)
        {
            // Notices that repeat the known state are ignored.
            if (networkState.IsConnected == _isNetworkConnected && networkState.IsWifi == _isWifiConnected)
                return;

            // Holds the connected flag from before this notice.
            var gsmConnectionChanged = _isNetworkConnected;
            _isNetworkConnected = networkState.IsConnected;

            // With nothing loaded only the flags are recorded. Same Wi-Fi flag: a connected change
            // runs the mobile handlers, none does nothing. Changed Wi-Fi flag: the Wi-Fi handlers
            // run. Example: from (connected, Wi-Fi) to (disconnected, no Wi-Fi) the Wi-Fi branch
            // runs, and OnWifiDisconnected sees offline and empties the whole queue.
            if (CurrentAudio == null || CurrentDocument == null || AudioList == null)
            {
                _isWifiConnected = networkState.IsWifi;
            }
            else if (_isWifiConnected == networkState.IsWifi)
            {
                if (gsmConnectionChanged == _isNetworkConnected)
                {
                    return;
                }

                if (_isNetworkConnected)
                {
                    OnGsmNetworkConnected();
                }
                else
                {
                    OnGsmNetworkDisconnected();
                }
            }
            else
            {
                _isWifiConnected = networkState.IsWifi;
                if (_isWifiConnected)
                {
                    OnWifiConnected();
                }
                else
                {
                    OnWifiDisconnected();
                }
            }
        }

        private void OnGsmNetworkDisconnected()
        {
            if (AudioList == null)
                return;

            // Offline on mobile data: the queue is emptied and the download service stopped, on
            // success or failure alike.
            _downloadService.RemoveAllItemsFromQueue()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => StopDownloadService(), e => StopDownloadService());
        }

        private void OnGsmNetworkConnected()
        {
            // Only exceptions thrown while building the chain reach this handler, which reports
            // them and rethrows; the subscription callback runs later on the UI scheduler.
            try
            {

                if (AudioList == null)
                    return;

                _audioTocService.GetAudioToc(CurrentAudio)
                                .SubscribeOn(_scheduleProvider.TaskPool)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(files =>
                                {
                                    // When no file in the table of contents has any progress, the
                                    // audio list is reinitialized. Otherwise the current file is
                                    // requested alone if not ready, or else the next missing file
                                    // is queued at High priority.
                                    if (!files.Any(x => x.DownloadProgress > 0))
                                    {
                                        _playback.InitializeAudioList(_playback.CurrentAudioList)
                                          .SubscribeOn(_scheduleProvider.TaskPool)
                                          .ObserveOn(_scheduleProvider.UiScheduler).Subscribe();
                                    }
                                    else
                                    {
                                        if (!AudioList.CurrentAudioFile.IsReadyToPlayback)
                                        {
                                            SendDownloadRequest(AudioList.CurrentAudioFile.Number, false);
                                        }
                                        else
                                        {
                                            var nextFileIndex = AudioList.CurrentAudioFile.Number + 1;
                                            var nextFile = AudioList.AudioFiles
                                                .FirstOrDefault(x => x.Number == nextFileIndex &&
                                                !x.IsReadyToPlayback);
                                            if (nextFile != null)
                                            {
                                                _downloadService.OnDownloadSingleItem(AudioList.AudioId, nextFile, AudioDownloadPriority.High)
                                                .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
                                            }
                                        }
                                    }
                                });
            }
            catch (NullReferenceException e)
            {
                _logService.Report(e, "NullPointers", $"CurrentAudio={CurrentAudio == null}");
                throw;
            }
        }

        private void OnWifiDisconnected()
        {
            if (AudioList == null)
                return;

            // Losing Wi-Fi but staying online keeps the priority downloads and drops the rest;
            // losing all connectivity empties the queue.
            if (_isNetworkConnected)
            {
                _downloadService.RemoveNotPriorityItemsFromQueue(AudioList.AudioId).SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
            }
            else
            {
                _downloadService.RemoveAllItemsFromQueue()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => StopDownloadService(), e => StopDownloadService());
            }
        }

        private void OnWifiConnected()
        {
            if (AudioList == null)
                return;

            _audioTocService.GetAudioToc(CurrentAudio)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(files =>
                {
                    // The list may have been cleared while the table of contents loaded, so nulls
                    // end the handler.
                    if (files == null || AudioList?.CurrentAudioFile == null || AudioList?.AudioFiles == null)
                        return;

                    if (!files.Any(x => x.DownloadProgress > 0))
                    {
                        _playback.InitializeAudioList(_playback.CurrentAudioList)
                                    .SubscribeOn(_scheduleProvider.TaskPool)
                                    .ObserveOn(_scheduleProvider.UiScheduler).Subscribe();
                    }
                    else
                    {

                        // With Wi-Fi pre-download on, a batch request is sent, naming the current
                        // file when it is not ready and -1 when it is. Without it, the same
                        // single-file logic as on mobile data applies.
                        if (_preDownloadFiles)
                        {
                            var fileIndex = !AudioList.CurrentAudioFile.IsReadyToPlayback ? AudioList.CurrentAudioFile.Number : -1;
                            SendDownloadRequest(fileIndex, true);
                        }
                        else
                        {
                            if (!AudioList.CurrentAudioFile.IsReadyToPlayback)
                            {
                                SendDownloadRequest(AudioList.CurrentAudioFile.Number, false);
                            }
                            else
                            {
                                var nextFileIndex = AudioList.CurrentAudioFile.Number + 1;
                                var nextFile = AudioList.AudioFiles.FirstOrDefault(x => x.Number == nextFileIndex &&
                                                                                               !x.IsReadyToPlayback);
                                if (nextFile != null)
                                {
                                    _downloadService.OnDownloadSingleItem(AudioList.AudioId, nextFile, AudioDownloadPriority.High)
                                        .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
                                }
                            }
                       }
                    }
                });
        }

        private void OnAudioFileChanged(IAudioFileModel file)
        {
            // After the subscription's filter every file here is ready, so the pending request is
            // cleared and the bar shows complete.
            if (file.IsReadyToPlayback)
            {
                _requestedFile = null;
                DownloadProgress = 100;
            }

            if (!file.IsReadyToPlayback)
                return;

            // Only a next file that exists and is not yet ready is fetched, and only when online.
            var nextFile = AudioList.GetNextFile();
            if (nextFile == null || nextFile?.IsReadyToPlayback == true)
                return;

            if (!_isNetworkConnected)
            {
                return;
            }

            // Pre-download on Wi-Fi with downloads not cancelled sends a batch request starting at
            // the next file; any other case queues just that file at High priority.
            if (_preDownloadFiles && _isWifiConnected && !_allDownloadsCancelled)
            {
                SendDownloadRequest(nextFile.Number, true);
            }
            else
            {
                _downloadService.OnDownloadSingleItem(AudioList.AudioId, nextFile, AudioDownloadPriority.High)
                    .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
            }
        }

        private void OnAudioSettingsChanged(IAudioConfigWrapper audioConfig)
        {
            // The view only gets notified when a period actually changes.
            if (JumpBackwardPeriod != audioConfig.SkipTimeBack)
            {
                JumpBackwardPeriod = audioConfig.SkipTimeBack;
            }
            if (JumpForwardPeriod != audioConfig.SkipTimeForward)
            {
                JumpForwardPeriod = audioConfig.SkipTimeForward;
            }

            // A 0.001 tolerance avoids float equality: 1.0 against 1.0004 is left alone, 1.0
            // against 1.25 changes speed.
            if (Math.Abs(_playback.PlaybackSpeed - audioConfig.PlaybackSpeed) > 0.001)
            {
                _playback.ChangePlaybackSpeed(audioConfig.PlaybackSpeed);
            }

            // Turning pre-download off trims queued non-priority items; turning it on only updates
            // the flag and takes effect on the next download decision.
            if (_preDownloadFiles != audioConfig.DownloadWhenWifi)
            {
                _preDownloadFiles = audioConfig.DownloadWhenWifi;
                UpdateDownloadQueue(_preDownloadFiles);
            }

            if(SleepModeEnabled != audioConfig.SleepModeEnabled)
            {
                SleepModeEnabled = audioConfig.SleepModeEnabled;
            }
        }

        private void OnAudioSleepModeSettingsChanged(SleepModeTimerNotification sleepModeTimerNotification)
        {
            // Only InProgress updates the countdown; other states leave TimeToSleep as it was.
            switch (sleepModeTimerNotification.SleepModeState)
            {
                case SleepModeState.InProgress:
                    TimeToSleep = sleepModeTimerNotification.TimerValue;
                    break;
            }
        }

        private void UpdateDownloadQueue(bool downloadWhenWifi)
        {
            // Nothing is trimmed when no audio is loaded.
            if (!downloadWhenWifi)
            {
                if (CurrentAudio != null)
                {
                    _downloadService.RemoveNotPriorityItemsFromQueue(CurrentAudio.DocumentId)
                            .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
                }
            }
        }

        private void OnDownloadItemChanged(AudioFileNotification item)
        {
            // A completed file shows 100 and becomes the last-downloaded marker. A later
            // non-complete notice for that file clears the marker, and a progress of 0 leaves the
            // bar unchanged.
            if (item.IsDownloaded)
            {
                DownloadProgress = 100;
                _lastDownloadedFileIndex = item.FileIndex;
            }
            else
            {
                if (item.FileIndex == _lastDownloadedFileIndex)
                    _lastDownloadedFileIndex = -1;

                if (item.FileIndex == AudioList.CurrentAudioFile.Number && item.DownloadProgress != 0)
                    DownloadProgress = item.DownloadProgress;
            }
        }

        private void OnRequestForNotReadyFile(AudioNotReadyNotification notification)
        {
            _logService.Debug(Tag, $"OnRequestForNotReadyFile file index: {notification?.RequestedFile?.Number} title: {notification?.RequestedFile?.Title}");
            // Without a list in the playback service the request belongs to no loaded audio and is
            // dropped.
            if (_playback.CurrentAudioList == null)
            {
                _logService.Debug(Tag, $"OnRequestForNotReadyFile - CurrentAudioList is null");
                return;
            }
            // Offline, the network message is shown and the bar is reset to 100 so it does not
            // stay at 0.
            if (!_isNetworkConnected)
            {
                _logService.Debug(Tag, $"OnRequestForNotReadyFile - network is not connected");
                ShowNetworkDisconnectedMessage();
                DownloadProgress = 100;
            }
            else
            {
                DownloadProgress = 0;

                // A null notification yields -1.
                var fileIndex = notification?.RequestedFile.Number ?? -1;

                _audioTocService.GetAudioToc(CurrentAudio)
                    .SubscribeOn(_scheduleProvider.TaskPool)
                    .ObserveOn(_scheduleProvider.UiScheduler)
                    .Subscribe(files =>
                    {
                        // Once any file has progress: a queued file shows its progress and the
                        // queue is reorganized around it; otherwise pre-download requests it (all
                        // files only on Wi-Fi); a user tap asks permission; anything else requests
                        // the single file. With nothing downloaded at all, permission is asked for
                        // the first file under the list's title.
                        if (files.Any(x => x.DownloadProgress > 0))
                        {
                            if (notification != null)
                            {
                                var item = _downloadService.GetItemFromQueue(notification.AudioId, notification.RequestedFile.Number);
                                if (item != null)
                                {
                                    if (AudioList.CurrentAudioFile.Number == fileIndex)
                                        DownloadProgress = item.DownloadProgress;

                                    _logService.Debug(Tag, $"OnRequestForNotReadyFile ReorganizeDownloadQueue fileIndex={item.FileIndex}, contentDownload=false, dowloadProgress = {item.DownloadProgress}");
                                    _downloadService.ReorganizeDownloadQueue(fileIndex, _preDownloadFiles && _isWifiConnected)
                                        .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
                                }
                                else if (_preDownloadFiles)
                                {
                                    _logService.Debug(Tag, $"OnRequestForNotReadyFile SendDownloadRequest fileIndex={fileIndex}, contentDownload=false");
                                    SendDownloadRequest(fileIndex, _isWifiConnected);
                                }
                                else if (notification.UserRequest)
                                {
                                    AskForDownloadPermission(notification.RequestedFile);
                                }
                                else
                                {
                                    SendDownloadRequest(fileIndex, false);
                                }
                            }
                            else if (_preDownloadFiles)
                            {
                                _logService.Debug(Tag, $"OnRequestForNotReadyFile SendDownloadRequest fileIndex={fileIndex}, contentDownload=false");
                                SendDownloadRequest(fileIndex, _isWifiConnected);
                            }
                            else
                            {
                                SendDownloadRequest(fileIndex, false);
                            }
                        }
                        else
                        {
                            AskForDownloadPermission(notification?.RequestedFile, true);
                        }
                    });
            }
        }

        private void HideJumpBack()
        {
            View?.HideJumpBack();
        }

        private void ShowJumpBack()
        {
            View?.ShowJumpBackButton();
        }

        private void AskForDownloadPermission(IAudioFileModel file = null, bool isFirstFile = false)
        {
            // Without a loaded list the pending file is dropped.
            if (AudioList == null)
            {
                _requestedFile = null;
                return;
            }

            var view = View;
            if (view == null)
                return;

            // The file is remembered before the visibility check so a hidden view can ask again
            // from OnNavigatedTo.
            if (file != null)
            {
                _requestedFile = file;
            }

            if (!view.IsVisible)
                return;

            // A file already queued at Immediate priority needs no question.
            if (file != null && _downloadService.HasItemInQueueWithPriority(AudioList.AudioId, file.Number, AudioDownloadPriority.Immediate))
                return;

            // The first-file case titles the dialog with the whole audio list; otherwise it uses
            // the remembered file's title.
            var title = isFirstFile ? _playback.CurrentAudioList?.Title : _requestedFile.Title;
            var content = string.Format(StringResources.DownloadDialogContent, title);

            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(content, StringResources.Yes, StringResources.No)
                                .Subscribe(res =>
                                {
                                    if (res == DialogResult.Positive)
                                    {
                                        // Positive downloads the remembered file, or -1 without
                                        // one, fetching all files only with pre-download on Wi-Fi.
                                        // Negative reports a declined download. An error from the
                                        // dialog keeps the file for another attempt.
                                        var fileIndex = _requestedFile?.Number ?? -1;
                                        SendDownloadRequest(fileIndex, _preDownloadFiles && _isWifiConnected);
                                    }
                                    else
                                    {
                                        _userNotRequestedDownloadStream.OnNext(Unit.Default);
                                    }
                                    _requestedFile = null;
                                },
                                e => _requestedFile = file);
            });
        }

        private void SendDownloadRequest(int fileIndex, bool downloadAllFiles)
        {
            // Requests need loaded audio and a current file.
            if (CurrentAudio == null || AudioList?.CurrentAudioFile == null)
                return;

            // For the current file, a file that just finished downloading starts playback instead
            // of a new download; otherwise the bar drops to 0.
            if (fileIndex == AudioList.CurrentAudioFile.Number)
            {
                if (_lastDownloadedFileIndex == fileIndex)
                {
                    TogglePlayerState();
                    return;
                }
                DownloadProgress = 0;
                _logService.Debug(Tag, $"SendDownloadRequest fileIndex={fileIndex}, contentDownload=false, dowloadProgress = 0");
            }

            // Offline stops here, after the bar was already set.
            if (!_isNetworkConnected)
                return;

            if (downloadAllFiles && _allDownloadsCancelled)
                downloadAllFiles = false;

            _logService.Debug(Tag, $"SendDownloadRequest-OnAudioRequest fileIndex={fileIndex}, downloadAllFiles={downloadAllFiles}, dowloadProgress = 0");
            // Assigning to the SerialDisposable disposes the previous request's subscription.
            _downloadRequestSubscription.Disposable = _downloadService.OnAudioRequest(CurrentAudio, fileIndex, downloadAllFiles)
                .SubscribeOn(_scheduleProvider.TaskPool).Subscribe();
        }

        private void ChangeToAudioPosition(IAudioListModel audioList, AudioPosition position)
        {
            _logService.Debug(Tag, $"ChangeToAudioPosition Start");
            // Already playing without a forced restore: playback continues untouched and only the
            // progress dialog goes away.
            if (_playback.IsPlaying() && !_forcePositionRestore)
            {
                _logService.Debug(Tag, "ChangeToAudioPosition - HideProgressDialog()");
                HideProgressDialog();
                return;
            }

            // Any initialized player is stopped. Initialization runs only if the state is
            // NotInitialized after that stop.
            if (_playback.State != PlayerState.NotInitialized)
            {
                _playback.Stop();
            }

            if (_playback.State == PlayerState.NotInitialized)
            {
                _logService.Debug(Tag, $"InitializeAudio Start");
                if (position != null)
                {
                    // The stored position's file becomes current when the list has it; an unknown
                    // index leaves the list's own current file.
                    var file = audioList.AudioFiles.FirstOrDefault(x => x.Number == position.Mp3FileIndex);
                    if (file != null)
                    {
                        audioList.ChangeAudioFile(file);
                    }
                }
                // AudioList is published before initialization, so the view already binds to it
                // while the playback service prepares.
                AudioList = audioList;
                _playback.InitializeAudioList(audioList)
                            .SubscribeOn(_scheduleProvider.TaskPool)
                            .ObserveOn(_scheduleProvider.UiScheduler)
                            .Subscribe(_ => OnAudioListInitialized(audioList, position));
            }
        }

        private void OnAudioListInitialized(IAudioListModel audioList, AudioPosition position)
        {
            _logService.Debug(Tag, $"InitializeAudio End");

            // A current file that is not ready cannot play. The progress dialog is hidden, the bar
            // shows 0, and a stored offset for that file is written onto it so playback can begin
            // there once it is downloaded.
            if (!audioList.CurrentAudioFile.IsReadyToPlayback)
            {
                _logService.Debug(Tag, "OnAudioListInitialized - HideProgressDialog()");
                HideProgressDialog();
                DownloadProgress = 0;
                _logService.Debug(Tag, "OnAudioInitialized, contentDownload=false, dowloadProgress = 0");

                if (position != null && audioList.CurrentAudioFile != null && position.Mp3FileIndex == audioList.CurrentAudioFile.Number)
                {
                    audioList.CurrentAudioFile.CurrentPosition = position.SecondsOffset;
                }
            }
            else
            {
                DownloadProgress = 100;
                // A ready file with no stored position plays from where the list stands. With a
                // position, playback moves to that file and offset before playing, and the
                // progress dialog closes only after play starts.
                if (position == null)
                {
                    _playback.Play().SubscribeOn(_scheduleProvider.TaskPool)
                                .ObserveOn(_scheduleProvider.UiScheduler)
                                .Subscribe(_ =>
                                {
                                    _logService.Debug(Tag, "OnAudioListInitialized - PLAY - HideProgressDialog()");
                                    HideProgressDialog();
                                });
                }
                else
                {
                    _logService.Debug(Tag, $"ChangePosition Start");
                    _playback.ChangePosition(position.Mp3FileIndex, position.SecondsOffset)
                        .SelectMany(x => _playback.Play())
                        .SubscribeOn(_scheduleProvider.UiScheduler)
                        .ObserveOn(_scheduleProvider.UiScheduler)
                        .Subscribe(_ =>
                        {
                            _logService.Debug(Tag, "OnAudioListInitialized - ChangePosition - HideProgressDialog()");
                            HideProgressDialog();
                        });
                    _logService.Debug(Tag, $"ChangePosition End");
                }
            }
        }

        /// <summary>
        /// True for 100 and above; 99 still counts as in progress.
        /// </summary>
        public bool ContentDownloaded => DownloadProgress >= 100;

        public int DownloadProgress
        {
            get { return _downloadProgress; }
            private set
            {
                // No change check: every assignment emits on the state stream and raises both
                // properties.
                _downloadProgress = value;
                _downloadStateChangedStream.OnNext(Unit.Default);
                this.RaisePropertyChanged(() => DownloadProgress);
                this.RaisePropertyChanged(() => ContentDownloaded);
            }
        }

        public override void OnNavigatedTo()
        {
            // Listeners are restored first, then IsPlaying is resynced from the playback service,
            // which may have changed while the view was away. A network check is requested before
            // the throttled listener is attached.
            SubscribeToBookPositionService();
            IsPlaying = _playback.State.HasFlag(PlayerState.Playing);
            _playback.StartAudioService();

            _networkStateService.CheckNetworkState();
            ListenToNetworkChanges();

            ListenToSleepModeTimerChange();

            // A load or sync still running behind a hidden view gets its progress dialog back.
            if (_isLoading || _isSyncing)
            {
                ShowDialog(()=>_dialogService.ShowProgressDialog(StringResources.LoadAudioDialogTitle, StringResources.LoadAudioDialogContent));
            }

            if (CurrentDocument == null) return;

            // An empty set means the local subscriptions were cleared while away; they are rebuilt
            // only when a list is loaded.
            if (AudioList != null && _localSubscriptions != null && !_localSubscriptions.Any())
            {
                CreateLocalSubscriptions();
            }

            // A pending disk-space warning takes precedence over a pending download question, and
            // offline drops the question in favour of the network message.
            if (_unsufficientDiskSpaceMessage)
                ShowUnsufficientDiskSpaceMessage();
            else if (_requestedFile != null)
            {
                if (!_isNetworkConnected)
                {
                    _requestedFile = null;
                    ShowNetworkDisconnectedMessage();
                }
                else AskForDownloadPermission(_requestedFile);
            }

            ShowUserRatingDialogIfAudioEnded();
        }

        private void ShowUserRatingDialogIfAudioEnded()
        {
            if (CurrentDocument == null)
                return;

            // The stored record, not the in-memory document, decides: only a progress of exactly
            // 100 with no dialog open can show the rating dialog.
            var dbVersionInfo = _versionInfoRepository.GetById(CurrentDocument.Id);

            if (dbVersionInfo?.Progress == 100 && !_dialogService.IsDialogShown && dbVersionInfo.CanUserRatingDialogBeShown)
                ShowUserRatingDialog(CurrentDocument.Id, CurrentDocument.IconUrl);
        }

        private void ListenToSleepModeTimerChange()
        {
            // Each call replaces the previous sleep-mode listener.
            _sleepModeTimerSubscription.Disposable = _audioSleepModeService.AudioSleepModeSettings
                .Subscribe(OnAudioSleepModeSettingsChanged);
        }

        private void ClearSleepModeTimerSubscription()
        {
            _sleepModeTimerSubscription.Disposable = Disposable.Empty;
        }

        private void SubscribeToBookPositionService()
        {
            // Only positions for the current document count, and only once playback has a local
            // position to compare against.
            _bookPositionSubcription.Disposable = _bookPositionService.RemotePositionStream
                .Where(position => position.VersionId == CurrentDocument?.Id && _playback?.CurrentDocumentPosition != null)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(position =>
                {
                    // Identical positions need no choice. A new remote position closes any open
                    // choose dialog, replaces the pending value and tries to show at once.
                    if (position.LocalPosition == position.RemotePosition)
                        return;

                    HidePositionChoose(false);

                    RemotePosition = position.RemotePosition;

                    ShowPositionChooseDialogIfPossible(true);
                }
            );
        }

        private void ShowPositionChooseDialogIfPossible(bool tryNow = false)
        {
            // tryNow gives an immediate attempt followed by one every 5 seconds; otherwise the
            // first attempt comes after 5 seconds. Each attempt is skipped until the dialog is
            // allowed, and polling ends when RemotePosition is cleared.
            var dialogDelay = tryNow
                ? Observable.Concat(
                        Observable.Return(Unit.Default),
                        Observable.Interval(TimeSpan.FromSeconds(5)).Select(_ => Unit.Default))
                : Observable.Interval(TimeSpan.FromSeconds(5)).Select(_ => Unit.Default);

            _showPositionChooseDialogSubscription.Disposable = dialogDelay
                .Where(_ => RemotePosition.HasValue && CanShowPositionChooseDialog())
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => ShowPositionChoose());
        }

        private void ShowDialog(Action dialogAction, bool restoreRemotePositionLater = true)
        {
            // Every other dialog first closes the position dialog. With restore enabled the remote
            // position is kept so polling can offer it again later.
            HidePositionChoose(restoreRemotePositionLater);
            dialogAction.Invoke();
        }

        private void HidePositionChoose(bool restoreLater = true)
        {
            _logService.LogEvent(Tag, $"HidePositionChoose restoreLater={restoreLater}");
            _dialogService.HidePositionChooseDialog();

            // Passing false drops the pending remote position for good.
            if (!restoreLater)
                RemotePosition = null;
        }

        private void ShowPositionChoose()
        {
            _logService.LogEvent(Tag, $"ShowPositionChoose RemotePosition={RemotePosition}");

            // Guards are rechecked because the polled condition may have changed before this runs
            // on the UI scheduler.
            if (!CanShowPositionChooseDialog())
                return;

            if (!RemotePosition.HasValue || AudioList?.CurrentAudioFile?.Title == null)
                return;

            var remotePosition = EpubPosition.decodePosition(RemotePosition.Value);

            var localAudioPosition = _playback.CurrentAudioPosition;
            var localTitle = AudioList.CurrentAudioFile.Title;

            AudioPosition remoteAudioPosition = null;

            // For EPUBs the remote reading position is mapped to an audio position through the
            // audio's mapping; a mapping failure only logs and leaves no remote audio position.
            // Other documents decode directly into file index and seconds.
            if (CurrentDocument.IsEpub)
            {
                try
                {
                    using (var synchroMeta = CurrentAudio.OpenAudioMapping())
                    {
                        remoteAudioPosition = synchroMeta.MapEpubPosition(remotePosition);
                    }
                }
                catch (Exception e)
                {
                    _logService.Warning(Tag, $"ShowPositionChoose mapping error {e}");
                }

            }
            else
            {
                remoteAudioPosition = new AudioPosition(remotePosition.chapterIndex, remotePosition.position);
            }

            if (localAudioPosition == null || remoteAudioPosition == null)
                return;

            // A remote file missing from the list drops the offer permanently.
            var remoteFile = AudioList.AudioFiles.FirstOrDefault(x => x.Number == remoteAudioPosition.Mp3FileIndex);
            if (remoteFile == null)
            {
                RemotePosition = null;
                return;
            }
            var remoteTitle = remoteFile.Title;

            // Example: local file 3 at 100 s against remote file 3 at 125 s is within 30 s, so the
            // offer is dropped. Remote file 3 at 140 s, or any other file, shows the dialog.
            if (localAudioPosition.Mp3FileIndex == remoteAudioPosition.Mp3FileIndex &&
                Math.Abs(remoteAudioPosition.SecondsOffset - localAudioPosition.SecondsOffset) <= JumpPeriod)
            {
                _logService.LogEvent(Tag, "ShowPositionChoose Retrived different but the difference is less than 30 seconds ");
                RemotePosition = null;
                return;
            }

            // Example: 3725 seconds formats as 01:02:05.
            var localOffset = TimeSpan.FromSeconds(localAudioPosition.SecondsOffset).ToString(@"hh\:mm\:ss");
            var remoteOffset = TimeSpan.FromSeconds(remoteAudioPosition.SecondsOffset).ToString(@"hh\:mm\:ss");

            // While the dialog is open, new remote positions and polling stop; playback pauses so
            // the choice applies to a still position.
            _bookPositionSubcription.Disposable = Disposable.Empty;
            _showPositionChooseDialogSubscription.Disposable = Disposable.Empty;

            if (_playback.IsPlaying())
            {
                _playback.Pause();
            }

            ShowDialog(() =>
            {
                _dialogService.ShowPositionChooseDialog(StringResources.PositionChooseDialog_Content_Player, new[]
                    {
                        new PositionChooseDialogItem(StringResources.PositionChooseDialog_LocalPosition, localTitle, localOffset),
                        new PositionChooseDialogItem(StringResources.PositionChooseDialog_RemotePosition, remoteTitle, remoteOffset)
                    })
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    // Choosing local saves it and pushes it as the authoritative position for the
                    // document, and for the audio when its id differs, then resumes. Choosing
                    // remote plays from the mapped position. Either way the offer is cleared.
                    if (result.SelectedIndex == 0)
                    {
                        _playback.SaveAudioPosition();
                        _bookPositionService.SendPosition(CurrentDocument.Id, _playback.BookPositionRequestOwnerId, true);

                        if (CurrentAudio != null && CurrentDocument.Id != CurrentAudio.Id)
                        {
                            _bookPositionService.SendPosition(CurrentAudio.Id, _playback.BookPositionRequestOwnerId, true);
                        }

                        _playback.Play();
                    }
                    else if (result.SelectedIndex == 1)
                    {
                        _playback.PlayFromAudioPosition(remoteAudioPosition);
                    }

                    RemotePosition = null;
                });
            });
        }

        private bool CanShowPositionChooseDialog()
        {
            // Allowed only with a stored document position, loaded audio, no load or sync running,
            // a visible view and no other dialog.
            if (CurrentDocument?.LastAccessPosition != null &&
                CurrentAudio != null &&
                !_isLoading &&
                !_isSyncing &&
                View != null &&
                View?.IsVisible == true &&
                !_dialogService.IsDialogShown)
            {
                return true;
            }

            return false;
        }

        public void OnAllDownloadsCanceled()
        {
            // Cancel-all also blocks future batch requests until OnAllDowloadRequested or a new
            // audio is opened.
            _allDownloadsCancelled = true;
            StopDownloadService();
        }

        public void OnAllDowloadRequested()
        {
            _allDownloadsCancelled = false;
        }

        public bool IsLoading => _isLoading;

        public void OnNavigateToParent()
        {
            _logService.LogEvent(Tag, $"OnNavigateToParent");
            // Nothing happens without a document or a playback position.
            if (CurrentDocument == null || _playback.CurrentDocumentPosition == null)
                return;

            var documentId = CurrentDocument.Id;
            // The progress-to-rate check runs on the task pool; only a true result notifies the
            // rating controller, and errors are logged.
            CanProgressAchievedNotificationBeSend(documentId).SubscribeOn(_scheduleProvider.TaskPool)
                                        .ObserveOn(_scheduleProvider.TaskPool)
                                        .Where(result => result).Subscribe(_=>
                                        {
                                            _bookRatingController.NotifyProgressToRateAchieved(documentId);
                                        }, e => _logService.BlackBox(e));

            // While playing, everything stays alive so listening continues after leaving.
            // Otherwise downloads, playback and listeners are torn down, positions are sent for
            // the document and, for EPUBs, the linked audio, and the state is cleared.
            if (!IsPlaying)
            {
                _downloadService.RemoveAllItemsFromQueue()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => StopDownloadService(), e => StopDownloadService());
                _playback.Stop();
                _playback.StopAudioService();
                ClearLocalSubscriptions();
                ClearNetworkSubscription();
                ClearSleepModeTimerSubscription();

                if (CurrentDocument.LastAccessPosition != null && CurrentDocument.AccessCount > 0)
                {
                    _logService.Debug(Tag, $"OnNavigateToParent - Sync CurrentDocument SyncVersionInfo");
                     _bookPositionService.SendPosition(CurrentDocument.Id, _playback.BookPositionRequestOwnerId);
                }

                if (CurrentDocument.IsEpub)
                {
                    if (CurrentAudio.LastAccessPosition != null && CurrentAudio.AccessCount > 0)
                    {
                        _logService.Debug(Tag, $"OnNavigateToParent - Sync CurrentAudio SyncVersionInfo");
                        _bookPositionService.SendPosition(CurrentAudio.Id, _playback.BookPositionRequestOwnerId);
                    }
                }

                ClearState();
                _playback.StopAndClear();
            }
        }

        public override void OnNavigatedFrom()
        {
            _logService.LogEvent(Tag, $"OnNavigatedFrom");
            // Remote positions stop arriving while the view is away; OnNavigatedTo subscribes
            // again.
            _bookPositionSubcription.Disposable = Disposable.Empty;

            if (CurrentDocument == null || _playback.CurrentDocumentPosition == null)
                return;

            // Leaving while paused stops playback and the audio service, rebuilds the local
            // subscriptions and drops the network and sleep listeners. Positions are sent only if
            // the document has a stored position.
            if (!IsPlaying)
            {
                _playback.Stop();
                _playback.StopAudioService();
                CreateLocalSubscriptions();
                ClearNetworkSubscription();
                ClearSleepModeTimerSubscription();

                if (CurrentDocument.LastAccessPosition == null)
                    return;

                if (CurrentDocument.AccessCount > 0)
                {
                    _logService.Debug(Tag, $"OnNavigatedFrom - Sync CurrentDocument - SyncVersionInfo");
                    _bookPositionService.SendPosition(CurrentDocument.Id, _playback.BookPositionRequestOwnerId);
                }

                if (CurrentDocument.IsEpub && CurrentAudio != null && CurrentAudio.AccessCount > 0)
                {
                    _logService.Debug(Tag, $"OnNavigatedFrom - Sync CurrentAudio - SyncVersionInfo");
                    _bookPositionService.SendPosition(CurrentAudio.Id, _playback.BookPositionRequestOwnerId);
                }
            }
        }

        private void ShowNetworkDisconnectedMessage()
        {
            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(StringResources.NetworkDisconnected, StringResources.Ok)
                                .Subscribe(_ =>
                                {
                                    // Dismissing the message with no audio loaded falls back to
                                    // the reader.
                                    if (CurrentAudio == null)
                                        SwitchToReader();
                                });
            });
        }

        private void ShowUnsufficientDiskSpaceMessage()
        {
            // The pending flag is cleared before showing, so the message appears once.
            _unsufficientDiskSpaceMessage = false;
            ShowDialog(()=>
            {
                _dialogService.ShowMessageDialog(StringResources.UnsufficientDiskSpace, StringResources.Ok)
                                .Subscribe();
            });
        }

        public void ClearState()
        {
            _logService.LogEvent(Tag, "ClearState");
            // The bar returns to 100 and all loaded content is dropped.
            DownloadProgress = 100;
            CurrentDocument = null;
            CurrentAudio = null;
            AudioList = null;
            IsPlaying = false;
            CoverUrl = null;
            HasCover = false;
            _isLoading = false;

            _loadRetryCount = 0;
            _requestedFile = null;
            _lastDownloadedFileIndex = -1;
            // Clearing RemotePosition also stops the choose-dialog polling; the first remote
            // request after the next load again uses a zero TimeSpan.
            RemotePosition = null;
            _isInitialRemotePositionRequest = true;
            _dontSyncAfterLoad = false;
            _dontSyncValidUntil = DateTime.MaxValue;

            ClearNetworkSubscription();
            ClearSleepModeTimerSubscription();
            // The queue is emptied and the download service stopped, whether removal succeeds or
            // fails.
            _downloadService.RemoveAllItemsFromQueue()
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => StopDownloadService(), e => StopDownloadService());
        }

        private void StopDownloadService()
        {
            _downloadService.StopDownloadService();
        }

        public int JumpBackwardPeriod
        {
            get { return _jumpBackwardPeriod; }
            private set
            {
                _jumpBackwardPeriod = value;
                this.RaisePropertyChanged(() => this.JumpBackwardPeriod);
            }
        }

        public int JumpForwardPeriod
        {
            get { return _jumpForwardPeriod; }
            private set
            {
                _jumpForwardPeriod = value;
                this.RaisePropertyChanged(() => this.JumpForwardPeriod);
            }
        }

        public TimeSpan TimeToSleep 
        {
            get{ return _timeToSleep; }
            private set
            {
                _timeToSleep = value;
                this.RaisePropertyChanged(() => this.TimeToSleep);
            }
        }
        
        public bool SleepModeEnabled
        {
            get{ return _sleepModeEnabled;}
            private set
            {
                _sleepModeEnabled = value;
                this.RaisePropertyChanged(() => this.SleepModeEnabled);
            }
        }

        public void OnBackFromBackground()
        {
            _logService.LogEvent(Tag, $"OnBackFromBackground");

            // Returning from background while paused asks for a remote position, which may lead to
            // the choose dialog.
            if (_playback.IsPlaying())
                return;
            GetRemotePosition();
        }

        public void OnEnterBackground()
        {
            _logService.LogEvent(Tag, $"OnEnterBackground");
        }

        /// <summary>
        /// The flag expires once DateTime.Now passes dontSyncValidUntil.
        /// </summary>
        public void DontSyncAfterLoad(bool dontSyncAfterLoad, DateTime dontSyncValidUntil)
        {
            // Consumed by the next GetRemotePosition call whether or not it is still valid.
            _dontSyncAfterLoad = dontSyncAfterLoad;
            _dontSyncValidUntil = dontSyncValidUntil;
        }

        private void DisableSleepMode()
        {
            // Only an enabled sleep mode is stopped and confirmed with a toast; otherwise the
            // command does nothing.
            if(SleepModeEnabled)
            {
                _settingsNotificationController.NotifyAudioSleepModeStatusChanged(SleepModeState.Stopped);
                _dialogService.ShowToast(StringResources.SleepModeDeactivated, 2000);
            }
        }

        private bool IsProgressAchievedInSeconds()
        {
            // Without a current audio position, progress cannot be judged and the answer is false.
            if(_playback?.CurrentAudioPosition == null) 
                return false;

            int progressAchievedSecondsValue = 120;

            // The offset is subtracted from the value the TOC service returns for the document and
            // that offset. Example: 3600 − 3500 = 100 < 120, so true.
            return _audioTocService.GetTotalSecondsOfTocsWithHigherOrEqualIndex(CurrentDocument.Id, _playback.CurrentAudioPosition.SecondsOffset)
                                   - _playback.CurrentAudioPosition.SecondsOffset < progressAchievedSecondsValue;
        }

         private IObservable<bool> CanProgressAchievedNotificationBeSend(long documentId)
         {
            // Exceptions from the repository read or the seconds check are delivered as OnError
            // instead of thrown.
            return Observable.Create<bool>(obs =>
            {
                try
                {
                    int progressAchievedValueInPercentage = 95;
                    var dbVersionInfo = _versionInfoRepository.GetById(documentId);
                    // All must hold: a record exists, the rating dialog was never shown, progress
                    // is at least 95, the record allows the dialog, and the 120-second check
                    // passes.
                    obs.OnNext(dbVersionInfo != null &&
                               !dbVersionInfo.RatingDialogShown &&
                               dbVersionInfo.Progress >= progressAchievedValueInPercentage &&
                               dbVersionInfo.CanUserRatingDialogBeShown &&
                               IsProgressAchievedInSeconds());
                    obs.OnCompleted();
                }
                catch (Exception e)
                {
                    obs.OnError(e);
                }
                return Disposable.Empty;
            });
         }
    }
}
