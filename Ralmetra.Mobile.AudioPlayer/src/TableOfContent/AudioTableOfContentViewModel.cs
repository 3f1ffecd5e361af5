/*
 * View model for an audiobook's table-of-contents screen with three tabs: the chapter list,
 * bookmarks, and details of an update to a new lector. Init resets state and loads the Document
 * and Audio version records. Setting Audio subscribes to download notifications, and OnNavigatedTo
 * loads the current tab and subscribes to the out-of-space and current-audio streams;
 * OnNavigatedFrom disposes all of these. Tab loads are guarded by _dataLoading, so a request made
 * while a load is running is dropped. Service calls run on the task pool, and their results are
 * observed on the UI scheduler before they touch bound lists or properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.AudioUpdate;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.UI.ViewModel;
using ReactiveUI;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public class AudioTableOfContentViewModel : RxViewModel, IAudioTableOfContentViewModel
    {
        /// <summary>
        /// Runtime type name, used as the tag for logged warnings.
        /// </summary>
        private string Tag => GetType().ToString();

        private readonly IContainer _container;
        private readonly IRalmetraPlaybackService _playback;
        private readonly IScheduleProvider _scheduleProvider;
        private readonly IAudioTocService _audioTocService;
        private readonly IFileNotificationService _fileNotificationService;
        private readonly IDialogService _dialogService;
        private readonly ILogService _logService;
        private readonly IAudioFileDownloadService _downloadService;
        private readonly IBookmarkRepository _bookmarkRepository;
        private readonly IVersionInfoRepository _versionInfoRepository;

        /// <summary>
        /// Assigning a new disposable to a SerialDisposable disposes the previous one, so
        /// subscribing again on each Audio change or navigation never leaves two notification
        /// subscriptions running.
        /// </summary>
        private readonly SerialDisposable _localSubscription = new SerialDisposable();

        /// <summary>
        /// These subscriptions last for one navigation: they are set in OnNavigatedTo or by the
        /// update tab setter, and reset to empty in OnNavigatedFrom.
        /// </summary>
        private readonly SerialDisposable _outOfSpaceSubscription = new SerialDisposable();
        private readonly SerialDisposable _audioUpdateSubscription = new SerialDisposable();
        private readonly SerialDisposable _currentAudioChangedSubscrition = new SerialDisposable();

        /// <summary>
        /// Receives the current file number when chapters load and is merged into
        /// CurrentAudioIndex, so observers get a value even when the audio list raises no property
        /// change.
        /// </summary>
        private readonly ISubject<int> _currentAudioIndex = new Subject<int>();

        /// <summary>
        /// These lists change only inside this class; the view sees them read-only through TocItems
        /// and BookmarkItems.
        /// </summary>
        private readonly ReactiveList<IAudioTocItemModel> _tocItems = new ReactiveList<IAudioTocItemModel>();
        private readonly ReactiveList<IBookmarkWrapper> _bookmarkItems = new ReactiveList<IBookmarkWrapper>();

        /// <summary>
        /// Every service is resolved from the container once, here, and each command is bound to
        /// its private handler.
        /// </summary>
        public AudioTableOfContentViewModel(IContainer container)
        {
            _container = container;

            _playback = _container.Resolve<IRalmetraPlaybackService>();
            _scheduleProvider = _container.Resolve<IScheduleProvider>();
            _audioTocService = _container.Resolve<IAudioTocService>();
            _fileNotificationService = _container.Resolve<IFileNotificationService>();
            _dialogService = _container.Resolve<IDialogService>();
            _logService = _container.Resolve<ILogService>();
            _downloadService = _container.Resolve<IAudioFileDownloadService>();
            _bookmarkRepository = _container.Resolve<IBookmarkRepository>();
            _versionInfoRepository = _container.Resolve<IVersionInfoRepository>();

            PlayFromChapterCommand = new DelegateCommand<IAudioTocItemModel>(PlayFromChapter);
            PlayFromBookmarkCommand = new DelegateCommand<IBookmarkWrapper>(PlayFromBookmark);
            DownloadAllChaptersCommand = new DelegateCommand(_ => DownloadAllChapters());
            StopDownloadCommand = new DelegateCommand(_ => StopDownload());
            CloseCommand = new DelegateCommand(_ => View?.CloseView());
            DeleteBookmarkCommand = new DelegateCommand<IBookmarkWrapper>(DeleteBookmark);
        }

        /// <summary>
        /// Asks for confirmation, and on a positive answer removes the bookmark from the repository
        /// and from the bound list, then shows a toast with duration 2000. A dialog error is only
        /// logged.
        /// </summary>
        private void DeleteBookmark(IBookmarkWrapper bookmark)
        {
            if (!View.IsVisible) return;

            var title = string.Format(StringResources.BookmarkRemoveDialogTitle, bookmark.Name);
            _dialogService.ShowMessageDialog(title, StringResources.Yes, StringResources.No)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    result =>
                    {
                        if (result == DialogResult.Positive)
                        {
                            _bookmarkRepository.Remove(bookmark);
                            _bookmarkItems.Remove(bookmark);
                            _dialogService.ShowToast(StringResources.BookmarkWasRemoved, 2000);
                        }
                    },
                    e => { _logService.Warning(Tag, "DeleteBookmark " + e); });
        }

        /// <summary>
        /// Removes every queued download item for this audiobook on the task pool, then tells the
        /// player view model on the UI thread that all downloads were canceled. Nothing happens
        /// while Audio is null.
        /// </summary>
        private void StopDownload()
        {
            if (Audio == null) return;
            _downloadService.RemoveItemsForAudiobook(Audio.DocumentId)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => { _container.Resolve<IPlayerViewModel>().OnAllDownloadsCanceled(); });
        }

        /// <summary>
        /// Tells the player view model first, then keeps IsDownloadAllCommandInProgress true until
        /// the download observable either emits a value or fails.
        /// </summary>
        private void DownloadAllChapters()
        {
            if (Audio == null) return;
            _container.Resolve<IPlayerViewModel>().OnAllDowloadRequested();
            IsDownloadAllCommandInProgress = true;
            _downloadService.DownloadAllChapters(Audio)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    _ => { IsDownloadAllCommandInProgress = false; },
                    e => { IsDownloadAllCommandInProgress = false; });

        }

        private bool _isDownloadAllCommandInProgress;

        public bool IsDownloadAllCommandInProgress
        {
            get { return _isDownloadAllCommandInProgress; }
            private set
            {
                _isDownloadAllCommandInProgress = value; 
                this.RaisePropertyChanged(nameof(IsDownloadAllCommandInProgress));
            }
            
        }
        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set
            {
                _isUpdateAvailable = value;
                RaisePropertyChanged(() => IsUpdateAvailable);
            }
        }

        public bool IsLoadingUpdateDetails
        {
            get { return _isLoadingUpdateDetails; }
            set
            {
                _isLoadingUpdateDetails = value;
                RaisePropertyChanged(()=>IsLoadingUpdateDetails);
            }
        }

        /// <summary>
        /// Setting a non-null tab view model replaces the update-request subscription, so only
        /// requests from the latest tab navigate away.
        /// </summary>
        public IAudioUpdateTabViewModel AudioUpdateTabViewModel
        {
            get { return _audioUpdateTabViewModel; }
            protected set
            {
                _audioUpdateTabViewModel = value;
                RaisePropertyChanged(() => AudioUpdateTabViewModel);

                if (_audioUpdateTabViewModel != null)
                {
                    _audioUpdateSubscription.Disposable = _audioUpdateTabViewModel
                        .RequestAudioUpdateStream
                        .ObserveOn(_scheduleProvider.UiScheduler)
                        .Subscribe(_ => OnAudioUpdateRequest());
                }
            }
        }

        /// <summary>
        /// True while a tab load is running. Every load path clears it, including error and
        /// early-exit paths; without that, LoadDataForTab would skip every later tab change.
        /// </summary>
        private volatile bool _dataLoading;
        private bool _isUpdateAvailable;
        private bool _isLoadingUpdateDetails;
        private IAudioUpdateTabViewModel _audioUpdateTabViewModel;

        /// <summary>
        /// OnNavigatedTo does nothing until this has set Audio. ClearData runs first so items from
        /// a previous book are not shown, and setting Audio subscribes to its download
        /// notifications.
        /// </summary>
        public void Init(long documentVersionId, long audioVersionId, bool isUpdateAvailable)
        {
            ClearData();
            Document = _versionInfoRepository.GetById(documentVersionId);
            Audio = _versionInfoRepository.GetById(audioVersionId);
            IsUpdateAvailable = isUpdateAvailable;
        }

        /// <summary>
        /// Opens the player view for the text Document, where the update is handled, and closes
        /// this screen.
        /// </summary>
        private void OnAudioUpdateRequest()
        {
            IoCContainer.Instance
                .Resolve<IPublicationNavigationService>()
                .NavigateToPlayerView(Document);

            View?.CloseView();
        }

        /// <summary>
        /// Chapters that are not yet downloaded are ignored. A downloaded chapter plays from offset
        /// 0 of its file, and the screen then closes.
        /// </summary>
        void PlayFromChapter(IAudioTocItemModel model)
        {
            if (!model.IsDownloaded) return;

            _playback.PlayFromPosition(model.FileIndex, 0);
            View?.CloseView();
        }

        /// <summary>
        /// Observable.Create runs its delegate during Subscribe, and no scheduler is given here, so
        /// the bookmark plays synchronously on the calling thread.
        /// </summary>
        void PlayFromBookmark(IBookmarkWrapper bookmark)
        {
            Observable.Create<Unit>(
                obs =>
                {
                    PlayFromBookmarkPosition(bookmark);
                    obs.OnNext(Unit.Default);
                    obs.OnCompleted();
                    return Disposable.Empty;
                }).Subscribe();
        }

        /// <summary>
        /// The branch is chosen by the bookmark's document id. For an EPUB Document, playback
        /// starts from an EpubPosition built from the position and chapter index. For Audio, it
        /// starts from an AudioPosition whose chapter index is cast to int. Any other id does
        /// nothing. If both records share an id and Document is EPUB, the EPUB branch wins.
        /// </summary>
        private void PlayFromBookmarkPosition(IBookmarkWrapper bookmark)
        {
            var currentId = bookmark.DocumentId;

            if (currentId == Document?.DocumentId && Document.IsEpub)
            {
                var epubPosition = new EpubPosition();
                epubPosition.position = bookmark.Position;
                epubPosition.chapterIndex = bookmark.ChapterIndex;
                _playback.PlayFromDocumentPosition(epubPosition);
            }
            else if (currentId == Audio?.DocumentId)
            {
                _playback.PlayFromAudioPosition(new AudioPosition((int)bookmark.ChapterIndex, bookmark.Position));
            }
        }

        public IVersionInfo Document
        {
            get { return _document; }
            set
            {
                _document = value;
                this.RaisePropertyChanged(nameof(Document));
            }

        }
        /// <summary>
        /// Each assignment, null included, raises the change and calls
        /// SubscribeToNotificationStream, which returns early for null.
        /// </summary>
        public IVersionInfo Audio
        {
            get { return _audio; }
            private set
            {
                _audio = value;
                this.RaisePropertyChanged(nameof(Audio));
                SubscribeToNotificationStream();
            }
        }


        /// <summary>
        /// Keeps only notifications for this audiobook. Audio is checked again inside the filter
        /// because it can change while the subscription is live.
        /// </summary>
        private void SubscribeToNotificationStream()
        {
            if (Audio == null) return;

            _localSubscription.Disposable = _fileNotificationService.AudioFilesDownloadNotificationStream
                .Where(x => x != null && Audio != null && x.AudioBookId == Audio.DocumentId)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(OnTocItemStateChange);
        }

        /// <summary>
        /// The update tab view model has its playback cleared, and then the backing field is set
        /// directly, so no property change is raised and no new subscription is made. Audio is
        /// kept, so OnNavigatedTo can restore the notification subscription.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            _localSubscription.Disposable = Disposable.Empty;
            _outOfSpaceSubscription.Disposable = Disposable.Empty;
            _audioUpdateSubscription.Disposable = Disposable.Empty;

            _audioUpdateTabViewModel?.ClearPlayback();
            _audioUpdateTabViewModel = null;

            _currentAudioChangedSubscrition.Disposable = Disposable.Empty;
        }

        /// <summary>
        /// Restores the subscriptions dropped by OnNavigatedFrom and loads data for the tab, if one
        /// is already selected.
        /// </summary>
        public override void OnNavigatedTo()
        {
            if (Audio == null)
                return;

            LoadDataForTab();
            SubscribeToNotificationStream();
            SubscribeToOutOfSpaceStream();

            SubscribeCurrentAudioChanging();
        }

        /// <summary>
        /// Highlights the chapter again each time the current audio file changes. When
        /// CurrentAudioList is null, nothing is subscribed.
        /// </summary>
        private void SubscribeCurrentAudioChanging()
        {
            _currentAudioChangedSubscrition.Disposable = _playback.CurrentAudioList
                ?.ObservableForProperty(x => x.CurrentAudioFile)
                .Subscribe(_ => { HighlightPlayedAudio(); });
        }

        private void SubscribeToOutOfSpaceStream()
        {
            _outOfSpaceSubscription.Disposable = _fileNotificationService.UnsufficientDiskSpaceStream
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(_ => ShowOutOfSpaceMessage());
        }

        private void ShowOutOfSpaceMessage()
        {
            _dialogService.ShowMessageDialog(StringResources.UnsufficientDiskSpace, StringResources.Ok)
                .Subscribe();
        }

        /// <summary>
        /// The matching chapter is found by file index; notifications for files not in the list are
        /// ignored.
        /// </summary>
        private void OnTocItemStateChange(AudioFileNotification item)
        {
            TocItems.FirstOrDefault(x => x.FileIndex == item.FileIndex)?.UpdateState(item);
        }

        private AudioTocTab? _currentTab;

        /// <summary>
        /// Setting the same non-null tab again does nothing. Any other change raises the property
        /// and loads that tab. For example, Toc to Toc is ignored, while null to Bookmarks loads
        /// bookmarks.
        /// </summary>
        public AudioTocTab? CurrentTab
        {
            get { return _currentTab; }
            set
            {
                if (_currentTab.HasValue && _currentTab == value) return;
                _currentTab = value;
                this.RaisePropertyChanged(nameof(CurrentTab));
                LoadDataForTab();
            }
        }

        /// <summary>
        /// The flag is set before dispatch, and each load method clears it when done. Nothing loads
        /// while no tab is selected.
        /// </summary>
        private void LoadDataForTab()
        {
            if (!CurrentTab.HasValue || _dataLoading) return;

            _dataLoading = true;

            switch (CurrentTab)
            {
                case AudioTocTab.Toc:
                    LoadTocs();
                    break;
                case AudioTocTab.Bookmarks:
                    LoadBookmarks();
                    break;
                case AudioTocTab.UpdateToLector:
                    LoadUpdateInfo();
                    break;
                default:
                    return;
            }

        }

        /// <summary>
        /// Update details are fetched only once per navigation. If the tab view model already
        /// exists, only the flag is cleared. Without a network connection a dialog is shown and
        /// both busy flags are reset.
        /// </summary>
        private void LoadUpdateInfo()
        {
            if (AudioUpdateTabViewModel != null)
            {
                _dataLoading = false;
                return;
            }

            IsLoadingUpdateDetails = true;
            if (!IoCContainer.Instance.Resolve<INetworkStateService>().IsNetworkAvailable)
            {
                _dialogService.ShowMessageDialog(StringResources.AudioUpdateRequiresNetworkAccess,
                        StringResources.Ok)
                    .Subscribe();

                _dataLoading = false;
                IsLoadingUpdateDetails = false;
                return;
            }

            RetriveUpdateDetails();
        }

        /// <summary>
        /// Fetches the available update for Document, then the item details for that update's
        /// AudioId, and pairs the two. On the UI thread it builds the update tab view model from
        /// the named parameters. Any failure in the chain goes to the network error handler.
        /// </summary>
        private void RetriveUpdateDetails()
        {
            var service = IoCContainer.Instance.Resolve<IAudioContentService>();
            var itemDetailsWebClient = IoCContainer.Instance.Resolve<IItemDetailsWebClient>();


            service.GetAvailableAudioUpdate(Document.DocumentId)
                .SelectMany(audioUpdate => itemDetailsWebClient.GetDetailsForItem(audioUpdate.AudioId),
                    (lhs, rhs) => new { AudioContentDto = lhs, UpdateDetails = rhs })
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(
                    result =>
                    {
                        var vm = IoCContainer.Instance.Resolve<IAudioUpdateTabViewModel>(
                            new Parameter("audioContent", result.AudioContentDto),
                            new Parameter("updateDetails", result.UpdateDetails)
                            );
                        OnUpdateDetailsRetrived(vm);
                    }, OnUpdateDetailsRetivedError);
        }

        private void OnUpdateDetailsRetivedError(Exception exception)
        {
            _dialogService.ShowMessageDialog(StringResources.err_network, StringResources.Ok)
                .Subscribe();

            IsLoadingUpdateDetails = false;
            _dataLoading = false;
        }

        /// <summary>
        /// Assigning the property also subscribes to the new tab's update requests.
        /// </summary>
        private void OnUpdateDetailsRetrived(IAudioUpdateTabViewModel vm)
        {
            AudioUpdateTabViewModel = vm;
            IsLoadingUpdateDetails = false;
            _dataLoading = false;
        }

        /// <summary>
        /// For artificial-voice audio the bookmarks belong to the text Document; otherwise they
        /// belong to the audiobook. This runs synchronously and clears the load flag at the end.
        /// </summary>
        private void LoadBookmarks()
        {
            var bookmarks = _bookmarkRepository.GetBookmarksForDocument(Audio.IsArtificialVoice
                ? Document
                : Audio);
            _bookmarkItems.Clear();
            _bookmarkItems.AddRange(bookmarks);
            _dataLoading = false;
        }

        /// <summary>
        /// When either record is missing, the chapter list is emptied at once. On a load error the
        /// existing items are kept and only the flag is reset.
        /// </summary>
        private void LoadTocs()
        {
            if (Audio == null || Document == null)
            {
                _tocItems.Clear();
                _dataLoading = false;
                return;
            }

            _audioTocService.GetAudioToc(Audio)
                .SubscribeOn(_scheduleProvider.TaskPool)
                .ObserveOn(_scheduleProvider.UiScheduler)
                .Subscribe(OnTocItemsLoaded,
                    e =>
                    {
                        _logService.Warning(Tag, "LoadTocs " + e);
                        _dataLoading = false;
                    });
        }

        /// <summary>
        /// Replaces the list, then pushes the current file number and marks that chapter as played,
        /// but only when a file is currently loaded.
        /// </summary>
        private void OnTocItemsLoaded(IEnumerable<IAudioTocItemModel> items)
        {
            _tocItems.Clear();
            _tocItems.AddRange(items);
            if (_playback?.CurrentAudioList?.CurrentAudioFile != null)
            {
                _currentAudioIndex.OnNext(_playback.CurrentAudioList.CurrentAudioFile.Number);
                HighlightPlayedAudio();
            }

            _dataLoading = false;
        }

        /// <summary>
        /// Writes the backing field directly, so resetting the tab raises no change and starts no
        /// load.
        /// </summary>
        private void ClearData()
        {
            _currentTab = null;
            _tocItems.Clear();
            _bookmarkItems.Clear();
            _dataLoading = false;
        }

        /// <summary>
        /// Raises CurrentTab again so the view reads it again. The setter is not called, so no data
        /// is reloaded.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(() => CurrentTab);
        }

        /// <summary>
        /// Exactly the chapters whose FileIndex equals the current file number are marked as
        /// played. For example, if the current file is 3, only the item with FileIndex 3 gets
        /// IsPlayed true.
        /// </summary>
        private void HighlightPlayedAudio()
        {
            var currentIndex = _playback.CurrentAudioList.CurrentAudioFile.Number;

            foreach (var item in TocItems)
            {
                item.IsPlayed = item.FileIndex == currentIndex;
            }
        }

        public IReadOnlyReactiveList<IAudioTocItemModel> TocItems => _tocItems;

        public IReadOnlyReactiveList<IBookmarkWrapper> BookmarkItems => _bookmarkItems;

        public ICommand PlayFromChapterCommand { get; }

        public ICommand PlayFromBookmarkCommand { get; }

        public ICommand DownloadAllChaptersCommand { get; }

        public ICommand StopDownloadCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand DeleteBookmarkCommand { get; }

        private IVersionInfo _document;
        private IVersionInfo _audio;

        /// <summary>
        /// Each read builds a new observable. It emits the file number whenever the current audio
        /// file changes, merged with numbers pushed on load. Without an audio list it emits only
        /// the pushed numbers.
        /// </summary>
        public IObservable<int> CurrentAudioIndex
        {
            get
            {
                return _playback?.CurrentAudioList?.ObservableForProperty(x => x.CurrentAudioFile)
                         .Select(x => x.Value.Number)
                         .Merge(_currentAudioIndex)
                       ?? _currentAudioIndex;
            }
        }
    }
}
