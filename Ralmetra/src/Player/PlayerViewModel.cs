using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Events.Player;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.IoC;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.UI;
using Ralmetra.Player.Toc;
using Ralmetra.TextFragment;
using Ralmetra.Viewer;
using Ralmetra.ViewModels;
using Optional;
using Optional.Unsafe;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.Player
{
    /// <summary>
    /// The player screen over the app's playback service: it opens the audiobook named by the
    /// navigation ("AudiobookId", or an ebook's id, whose lector is played), restores its saved
    /// position, and turns the screen's commands into playback steps. Positions are shown within
    /// the chapter (Chapter display mode) or within the whole book (Remaining, Percent).
    /// </summary>
    public class PlayerViewModel : ViewModelBase, IPlayerViewModel
    {
        public const string AudiobookIdParameter = "AudiobookId";
        public const string OpenReaderOnFailureParameter = "OpenReaderOnFailure";

        internal static readonly float[] PlaybackSpeeds = { 0.75f, 1f, 1.25f, 1.5f, 2f };

        private readonly IContainer _container;
        private readonly IRalmetraPlaybackService _playback;
        private readonly INativeNavigationService _nativeNavigation;
        private readonly IPublicationRepository _publicationRepository;
        private readonly IAudioDownloadService _audioDownloadService;
        private readonly ILogService _logService;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly SerialDisposable _fileSubscription = new SerialDisposable();
        private readonly SerialDisposable _listSubscription = new SerialDisposable();

        private Guid _audiobookId;
        private Guid _documentId;
        private bool _openReaderOnFailure = true;
        private Option<EpubPosition> _placeRead;
        private bool _isClosed;
        private IAudioFileModel _currentAudioFile;
        private bool _isPlaying;
        private bool _canJumpBack;
        private bool _showToc;
        private string _audiobookTitle;
        private string _coverUrl;
        private PlayerViewState _playerViewState = PlayerViewState.Default;
        private Option<IPlayerTocViewModel> _playerTocViewModel;

        public PlayerViewModel(IContainer container)
        {
            _container = container;
            _playback = container.Resolve<IRalmetraPlaybackService>();
            _nativeNavigation = container.Resolve<INativeNavigationService>();
            _publicationRepository = container.Resolve<IRealmFactory>().GetRealmRepository<IPublicationRepository>(RealmHolder.Instance);
            _audioDownloadService = container.Resolve<IAudioDownloadService>();
            _logService = container.Resolve<ILogService>();
            AudioSettings = container.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(RealmHolder.Instance).Audio;
            SleepModeState = container.Resolve<ISleepModeStateModel>();

            CloseViewCommand = new DelegateCommand(CloseView);
            NavigateBackCommand = new DelegateCommand(CloseView);
            NextChapterCommand = new DelegateCommand(() => _playback.RequestNextFile());
            PreviousChapterCommand = new DelegateCommand(() => _playback.RequestPreviousFile());
            SeekStartedCommand = new DelegateCommand(() => _playback.SeekStarted(Option.None<float>()));
            SeekEndedCommand = new DelegateCommand(() => _playback.SeekToPosition());
            JumpBackwardCommand = new DelegateCommand(() => _playback.JumpBackward(TimeSpan.FromSeconds(AudioSettings.SkipTimeBack)));
            JumpForwardCommand = new DelegateCommand(() => _playback.JumpForward(TimeSpan.FromSeconds(AudioSettings.SkipTimeForward)));
            TogglePlayerStateCommand = new DelegateCommand(() => _playback.TogglePlaybackState().Subscribe(_ => { }, OnError));
            BackToPreviousPositionCommand = new DelegateCommand(() => _playback.BackToPreviousPosition());
            ClearJumpBackListCommand = new DelegateCommand(() =>
            {
                _playback.ClearPreviousPositionsList();
                CanJumpBack = false;
            });
            SwitchToReaderCommand = new DelegateCommand(() => NavigateToEbook(false));
            ShowTableOfContentCommand = new DelegateCommand(ShowTableOfContent);
            ToggleBookmarkCommand = new DelegateCommand(ToggleBookmark);
            ShowSettingsCommand = new DelegateCommand(() => _container.Resolve<IPlayerNavigationService>().ShowSettings());
            ToggleDownloadButtonCommand = new DelegateCommand(ToggleDownload);
            TogglePositionDisplayModeCommand = new DelegateCommand(() => AudioSettings.TogglePositionDisplayMode());
            ChangeDisplayViewTypeCommand = new DelegateCommand(() => AudioSettings.UpdatePreferredView(
                AudioSettings.PreferredView == PreferredPlayerView.Full ? PreferredPlayerView.Car : PreferredPlayerView.Full));
            ChangePlaybackSpeedCommand = new DelegateCommand(ChangePlaybackSpeed);

            AudioSettings.PropertyChanged += OnAudioSettingsChanged;
        }

        public ICommand CloseViewCommand { get; }
        public ICommand NextChapterCommand { get; }
        public ICommand PreviousChapterCommand { get; }
        public ICommand SeekStartedCommand { get; }
        public ICommand SeekEndedCommand { get; }
        public ICommand JumpBackwardCommand { get; }
        public ICommand JumpForwardCommand { get; }
        public ICommand TogglePlayerStateCommand { get; }
        public ICommand BackToPreviousPositionCommand { get; }
        public ICommand ClearJumpBackListCommand { get; }
        public ICommand SwitchToReaderCommand { get; }
        public ICommand ShowTableOfContentCommand { get; }
        public ICommand ToggleBookmarkCommand { get; }
        public ICommand ShowSettingsCommand { get; }
        public ICommand ToggleDownloadButtonCommand { get; }
        public ICommand NavigateBackCommand { get; }
        public ICommand TogglePositionDisplayModeCommand { get; }
        public ICommand ChangeDisplayViewTypeCommand { get; }
        public ICommand ChangePlaybackSpeedCommand { get; }

        public IAudioSettings AudioSettings { get; }

        public ISleepModeStateModel SleepModeState { get; }

        public IAudioFileModel CurrentAudioFile
        {
            get => _currentAudioFile;
            private set
            {
                if (SetProperty(ref _currentAudioFile, value))
                {
                    _fileSubscription.Disposable = value == null
                        ? Disposable.Empty
                        : Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                h => value.PropertyChanged += h, h => value.PropertyChanged -= h)
                            .Subscribe(_ => RaisePositionsChanged());
                    RaisePositionsChanged();
                    RaisePropertyChanged(nameof(VoiceOverChapterTitle));
                    RaisePropertyChanged(nameof(DownloadProgress));
                }
            }
        }

        /// <summary>Seconds played: within the chapter in Chapter mode, else within the whole book.</summary>
        public int CurrentPosition => CurrentAudioFile == null
            ? 0
            : CurrentAudioFile.CurrentPosition + (IsBookMode ? OffsetInBook : 0);

        /// <summary>Seconds left: of the chapter in Chapter mode, else of the whole book.</summary>
        public int LeftToPlay => CurrentAudioFile == null
            ? 0
            : IsBookMode
                ? BookLength - OffsetInBook - CurrentAudioFile.CurrentPosition
                : CurrentAudioFile.LengthInSeconds - CurrentAudioFile.CurrentPosition;

        private bool IsBookMode => AudioSettings.PositionDisplayMode != AudioPositionDisplayMode.Chapter;

        private IEnumerable<IAudioFileModel> AudioFiles =>
            _playback.CurrentAudioList.Map(list => list.AudioFiles ?? Enumerable.Empty<IAudioFileModel>())
                .ValueOr(Enumerable.Empty<IAudioFileModel>());

        private int OffsetInBook => AudioFiles.Where(file => file.Number < CurrentAudioFile.Number).Sum(file => file.LengthInSeconds);

        private int BookLength => Math.Max(AudioFiles.Sum(file => file.LengthInSeconds), CurrentAudioFile?.LengthInSeconds ?? 0);

        public string CoverUrl
        {
            get => _coverUrl;
            private set
            {
                if (SetProperty(ref _coverUrl, value))
                {
                    RaisePropertyChanged(nameof(BackgroundUrl));
                }
            }
        }

        public string BackgroundUrl => CoverUrl;

        public string AudiobookTitle
        {
            get => _audiobookTitle;
            private set => SetProperty(ref _audiobookTitle, value);
        }

        public string VoiceOverChapterTitle => CurrentAudioFile?.Title ?? string.Empty;

        public bool IsPlaying
        {
            get => _isPlaying;
            private set => SetProperty(ref _isPlaying, value);
        }

        public bool CanJumpBack
        {
            get => _canJumpBack;
            private set
            {
                if (SetProperty(ref _canJumpBack, value))
                {
                    RaisePropertyChanged(nameof(IsShowingJumpBackButton));
                }
            }
        }

        public bool IsShowingJumpBackButton => CanJumpBack;

        public bool CanShowSwitchToReader => _publicationRepository.GetPublicationById(_audiobookId)
            .Exists(publication => publication.IsSynchrobook || publication.IsEbook);

        public Option<IPlayerTocViewModel> PlayerTocViewModel
        {
            get => _playerTocViewModel;
            private set => SetProperty(ref _playerTocViewModel, value);
        }

        public bool ShowToc
        {
            get => _showToc;
            private set => SetProperty(ref _showToc, value);
        }

        public bool IsSample => _playback.CurrentSample.HasValue && _audiobookId == Guid.Empty;

        public int DownloadProgress => CurrentChapter.Map(chapter => chapter.DownloadProgress).ValueOr(0);

        public PlayerViewState PlayerViewState
        {
            get => _playerViewState;
            private set => SetProperty(ref _playerViewState, value);
        }

        public bool IsCarViewShown => AudioSettings.PreferredView == PreferredPlayerView.Car;

        private Option<Mobile.Db.Audio.Models.IAudioChapter> CurrentChapter =>
            _publicationRepository.GetPublicationById(_audiobookId)
                .FlatMap(publication => (publication as IAudiobook).SomeNotNull())
                .FlatMap(audiobook => audiobook.Chapters.FirstOrDefault(chapter => chapter.FileIndex == CurrentAudioFile?.Number).SomeNotNull());

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.TryGetValue<bool>(OpenReaderOnFailureParameter, out var openReaderOnFailure))
            {
                _openReaderOnFailure = openReaderOnFailure;
            }
            if (!parameters.TryGetValue<string>(AudiobookIdParameter, out var id) || !Guid.TryParse(id, out var publicationId))
            {
                return;
            }

            var publication = _publicationRepository.GetPublicationById(publicationId);
            var audiobook = publication.FlatMap(p => p.IsAudio
                ? (p as IAudiobook).SomeNotNull()
                : _publicationRepository.FindLectorForEbook(p.LocalId));
            _audiobookId = audiobook.Map(a => a.LocalId).ValueOr(publicationId);
            _documentId = publication.Exists(p => p.IsEbook)
                ? publicationId
                : audiobook.FlatMap(a => a.LinkedEbook).Map(ebook => ebook.LocalId).ValueOr(_audiobookId);
            AudiobookTitle = publication.Map(p => p.Title).ValueOrDefault();
            CoverUrl = publication.FlatMap(p => p.PlaybackCoverUrl.Else(p.CoverUrl)).ValueOrDefault();
            RaisePropertyChanged(nameof(CanShowSwitchToReader));
            // The reader's switch (the opening that asks for no sync) hands over the place read, which the audio plays from.
            if (parameters.TryGetValue<bool>(Constants.NavigationParams.DontSyncOnOpen, out var fromReader) && fromReader)
            {
                _placeRead = publication.Filter(p => p.IsEbook).FlatMap(p => p.OpenPosition).Map(EpubPosition.decodePosition);
            }

            // After Remove files the playback's list still counts the removed files as ready: it goes
            // (the audio service stays), and the list is loaded anew below, so they download again.
            if (_playback.PlayingAudioId.Contains(_audiobookId) && _playback.CurrentAudioList.Exists(list => list.AudioFiles.Any(file =>
                    file.IsReadyToPlayback && !audiobook.Exists(a => a.Chapters.Any(chapter => chapter.FileIndex == file.Number && chapter.IsDownloaded)))))
            {
                _playback.Stop();
                _container.Resolve<IAudioPlayerService>().StopAndClear();
            }
            // Another book stops first (its stop ends the audio service; this book's play starts it again),
            // so the playback observed from here on shows none of its chapter or place.
            _playback.StopOtherThan(_audiobookId);
            ObservePlayback();
            // The platform's audio service follows the playback from here on (its media session, which
            // media buttons and a car reach, and its notification), as the older player started it.
            _playback.StartAudioService();
            // A chapter that playback reaches and the device lacks is downloaded from here on.
            audiobook.MatchSome(a => _container.Resolve<IAudioAutoDownloadService>().StartAutoDownload(a.LocalId, a.RemoteId));
            if (_playback.PlayingAudioId.Contains(_audiobookId) && _playback.CurrentAudioList.HasValue)
            {
                OnAudioListReady(_playback.CurrentAudioList.ValueOrFailure());
                return;
            }
            LoadAudioList(audiobook);
        }

        private void ObservePlayback()
        {
            _subscriptions.Add(_playback.StateChangeStream.Subscribe(_ =>
            {
                IsPlaying = _playback.IsPlaying();
                CurrentAudioFile = _playback.CurrentAudioFile.ValueOrDefault() ?? CurrentAudioFile;
            }));
            _subscriptions.Add(_playback.JumpElementAddedStream.Subscribe(_ => CanJumpBack = true));
            _subscriptions.Add(_playback.JumpListEmptyStream.Subscribe(_ => CanJumpBack = false));
            _subscriptions.Add(Core.Utils.Client.EventsHub.EventsStream<Mobile.Common.Events.DomainEvents.ChapterPlaybackRequested>()
                .Subscribe(request => PlayChapter(request.AudioChapterId)));
            _subscriptions.Add(_audioDownloadService.DownloadEventStream
                .Where(info => info.Source.Exists(item => item.FileIndex == CurrentAudioFile?.Number))
                .Subscribe(OnDownloadEvent));
        }

        private void LoadAudioList(Option<IAudiobook> audiobook)
        {
            PlayerViewState = PlayerViewState.WithLoading(true);
            _subscriptions.Add(_container.Resolve<IAudioContentService>().CreateAudioList(_documentId, _audiobookId)
                .SelectMany(list => _playback.InitializeBooksInfo(_documentId, _audiobookId).Select(_ => list))
                .Do(list => RestorePosition(audiobook, list))
                .SelectMany(list => _playback.InitializeAudioList(list).Select(_ => list))
                .Subscribe(OnAudioListReady, OnError));
        }

        /// <summary>
        /// The saved position is the audio file index and the second in it, encoded. It is set on
        /// the list before the player takes it, so the file the player finds missing (and has
        /// downloaded first) is that one.
        /// </summary>
        private void RestorePosition(Option<IAudiobook> audiobook, IAudioListModel list)
        {
            audiobook.FlatMap(a => a.LastLocalPosition.Else(a.LastAccessPosition))
                .Filter(EpubPosition.isPositionEncoded)
                .Map(EpubPosition.decodePosition)
                .FlatMap(position => list.AudioFiles.FirstOrDefault(file => file.Number == position.chapterIndex).SomeNotNull()
                    .Map(file => { file.CurrentPosition = position.position; return file; }))
                .MatchSome(list.ChangeAudioFile);
        }

        private void OnAudioListReady(IAudioListModel list)
        {
            _listSubscription.Disposable = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => list.PropertyChanged += h, h => list.PropertyChanged -= h)
                .Where(args => args.EventArgs.PropertyName == nameof(IAudioListModel.CurrentAudioFile))
                .Subscribe(_ => CurrentAudioFile = list.CurrentAudioFile);
            CurrentAudioFile = list.CurrentAudioFile;
            IsPlaying = _playback.IsPlaying();
            PlayerViewState = PlayerViewState.WithLoading(false);
            _placeRead.MatchSome(_playback.PlayFromDocumentPosition);
            _placeRead = Option.None<EpubPosition>();
            _container.Resolve<ISyncRequestController>().RequestSyncPublicationTextFragments(_audiobookId, ViewerViewModel.TextFragmentSyncDelay);
        }

        private void OnDownloadEvent(DownloadInfo<AudioDownloadError, AudioFileDownloadItem> info)
        {
            var state = PlayerViewState.DownloadState;
            switch (info.State)
            {
                case DownloadState.AddedToQueue:
                case DownloadState.Downloading:
                    state = state.WithDownloading(true).WithAudioDownloadError(Option.None<AudioDownloadError>());
                    break;
                case DownloadState.DownloadError:
                    state = state.WithDownloading(false).WithAudioDownloadError(info.Error);
                    break;
                default:
                    state = state.WithDownloading(false);
                    break;
            }
            PlayerViewState = PlayerViewState.WithDownloadState(state);
            RaisePropertyChanged(nameof(DownloadProgress));
        }

        private void OnError(Exception exception)
        {
            _logService.Error(this, "Audiobook could not be opened", exception);
            PlayerViewState = PlayerViewState.WithLoading(false)
                .WithDownloadState(PlayerViewState.DownloadState.WithDownloading(false));
        }

        private void ToggleDownload()
        {
            var downloadState = PlayerViewState.DownloadState;
            if (downloadState.IsDownloading && !downloadState.Error.HasValue)
            {
                _audioDownloadService.StopDownload();
                return;
            }
            _audioDownloadService.DownloadAudiobook(_audiobookId, CurrentAudioFile?.Number ?? 0);
        }

        /// <summary>
        /// Bookmarks the current place of the audiobook, named "file title, h:mm:ss"; a bookmark
        /// already standing at that place is removed instead.
        /// </summary>
        private void ToggleBookmark()
        {
            var file = CurrentAudioFile;
            if (file == null || !_publicationRepository.GetPublicationById(_audiobookId).HasValue)
            {
                return;
            }
            _container.Resolve<ITextFragmentService>().ToggleBookmark(new AudioBookmarkDescription(
                _audiobookId, new Core.Audio.AudioPosition(file.Number, file.CurrentPosition), file.Title ?? AudiobookTitle));
        }

        /// <summary>A chapter picked in the table of contents plays from its start.</summary>
        private void PlayChapter(Guid audioChapterId)
        {
            _publicationRepository.GetAudiobookById(_audiobookId)
                .FlatMap(audiobook => audiobook.Chapters.FirstOrDefault(chapter => chapter.LocalId == audioChapterId).SomeNotNull())
                .MatchSome(chapter =>
                {
                    _playback.PlayFromAudioPosition(new Core.Audio.AudioPosition(chapter.FileIndex, 0));
                    HideTableOfContent();
                });
        }

        private IPlayerTocViewModel CreateTableOfContent()
        {
            var toc = _container.Resolve<IPlayerTocViewModel>();
            _subscriptions.Add(toc.CloseStream.Subscribe(_ => HideTableOfContent()));
            return toc;
        }

        private void ShowTableOfContent()
        {
            var toc = PlayerTocViewModel.ValueOr(CreateTableOfContent);
            PlayerTocViewModel = toc.Some();
            toc.OnShow(_audiobookId, AudiobookTitle, Option.None<Guid>());
            ShowToc = true;
        }

        private void HideTableOfContent()
        {
            PlayerTocViewModel.MatchSome(toc => toc.OnHide());
            ShowToc = false;
        }

        private void ChangePlaybackSpeed()
        {
            var next = PlaybackSpeeds.FirstOrDefault(speed => speed > AudioSettings.PlaybackSpeed + 0.001f);
            AudioSettings.UpdatePlaybackSpeed(next == 0 ? PlaybackSpeeds[0] : next);
        }

        private void CloseView()
        {
            if (ShowToc)
            {
                HideTableOfContent();
                return;
            }
            _playback.SaveAudioPosition();
            if (_audiobookId != Guid.Empty)
            {
                _playback.SyncAudioToDocument();
            }
            Close();
        }

        public void CloseViewWithoutSync()
        {
            _playback.SaveAudioPosition();
            Close();
        }

        private void Close()
        {
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            PlayerViewEvents.PlayerClosed.Publish(_documentId, _audiobookId);
            _nativeNavigation.GoBack(true);
        }

        /// <summary>
        /// Opens the reader for the book: what to do there is asked of the switch service. With
        /// OpenReaderOnFailure off (the player was opened because the reader failed), the player
        /// only goes back.
        /// </summary>
        public void NavigateToEbook(bool handlingError)
        {
            if (!_openReaderOnFailure)
            {
                Close();
                return;
            }
            _container.Resolve<ISwitchToReaderService>().DetermineSwitchAction(_audiobookId).Match(result =>
            {
                switch (result.RequestedAction)
                {
                    case SwitchToReaderResult.Action.Open:
                        _playback.PauseAndSync();
                        PlayerViewEvents.SwitchToViewerRequest.Publish(result.PublicationId);
                        break;
                    case SwitchToReaderResult.Action.Close:
                        Close();
                        break;
                    default:
                        _playback.PauseAndSync();
                        PlayerViewEvents.OpenEbookFromAudioInViewer.Publish(_audiobookId);
                        break;
                }
            }, reason => _logService.Warning(this, $"The reader cannot be opened: {reason}"));
        }

        private void OnAudioSettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IAudioSettings.PositionDisplayMode) || args.PropertyName == nameof(IAudioSettings.PositionDisplayModeValue))
            {
                RaisePositionsChanged();
            }
            else if (args.PropertyName == nameof(IAudioSettings.PreferredView) || args.PropertyName == nameof(IAudioSettings.PreferredViewValue))
            {
                RaisePropertyChanged(nameof(IsCarViewShown));
            }
            else if (args.PropertyName == nameof(IAudioSettings.PlaybackSpeed))
            {
                _container.Resolve<IAudioPlayerService>().ChangePlaybackSpeed(AudioSettings.PlaybackSpeed);
            }
        }

        private void RaisePositionsChanged()
        {
            RaisePropertyChanged(nameof(CurrentPosition));
            RaisePropertyChanged(nameof(LeftToPlay));
        }

        public void OnResume()
        {
            IsPlaying = _playback.IsPlaying();
            CurrentAudioFile = _playback.CurrentAudioFile.ValueOrDefault() ?? CurrentAudioFile;
        }

        public void OnSleep(bool entersBackground = false)
        {
            _playback.SaveAudioPosition();
        }

        public override void Destroy()
        {
            AudioSettings.PropertyChanged -= OnAudioSettingsChanged;
            _subscriptions.Dispose();
            _fileSubscription.Dispose();
            _listSubscription.Dispose();
            PlayerTocViewModel.MatchSome(toc => toc.Dispose());
            base.Destroy();
        }
    }
}
