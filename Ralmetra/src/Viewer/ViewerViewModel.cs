using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Navigation;
using Ralmetra.Constants;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.UI;
using Ralmetra.TextFragment;
using Ralmetra.Viewer.Font;
using Ralmetra.Viewer.Menu;
using Ralmetra.Viewer.Sample;
using Ralmetra.Viewer.Search;
using Ralmetra.Viewer.TargetPosition;
using Ralmetra.Viewer.Toc;
using Ralmetra.ViewModels;
using Optional;
using Optional.Unsafe;
using IContainer = Ralmetra.Mobile.IoC.IContainer;
using ProcessedChapter = Ralmetra.Epub.ProcessedContent.ProcessedChapter;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The reading screen of one stored ebook (navigation parameter LocalEbookId): opens its EPUB,
    /// loads the chapter chunk at the saved position and hands it to the page as scripts, moves by
    /// chunks and chapters, jumps from the contents, toggles bookmarks, restyles the page when the
    /// font, its size or the page settings (margins, line spacing, alignment, mode) change, and
    /// keeps the position in the ebook's record when it closes.
    /// </summary>
    public class ViewerViewModel : ViewModelBase, IViewerViewModel, IDisposable
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IPublicationFileService _publicationFileService;
        private readonly IExtendedStorageManager _storageManager;
        private readonly IContentLoader _contentLoader;
        private readonly ITextFragmentService _textFragmentService;
        private readonly IViewerFontSettings _fontSettings;
        private readonly IContainer _container;
        private readonly ViewerJavaScriptProxy _javaScriptProxy = new ViewerJavaScriptProxy();

        /// <summary>How long the book's page shows before its bookmarks and quotes are synced.</summary>
        internal static readonly TimeSpan TextFragmentSyncDelay = TimeSpan.FromSeconds(2);

        private Option<ViewerTocViewModel> _toc;
        private IViewerMenuViewModel _menu;
        private IViewerSearchResultsViewModel _searchResults;
        private IViewerSelectionMenuViewModel _selectionMenu;
        private IChapter[] _chapters = Array.Empty<IChapter>();
        private bool _isClosed;
        private Option<IViewerReadingSessionManager> _readingSession;
        private Option<short> _enteredChapter;
        private Option<(int First, int Last, DateTimeOffset ShownAt)> _pageShown;

        public ViewerViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _realmFactory = container.Resolve<IRealmFactory>();
            _publicationFileService = container.Resolve<IPublicationFileService>();
            _storageManager = container.Resolve<IExtendedStorageManager>();
            _contentLoader = container.Resolve<IContentLoader>();
            _textFragmentService = container.Resolve<ITextFragmentService>();
            _fontSettings = container.Resolve<IViewerFontSettings>();
            ReaderSettings = _realmFactory.GetRealmRepository<ISettingsRepository>(RealmHolder.Instance).Reader;
            BookPositionHistory = container.Resolve<IViewerBookPositionHistory>();

            GoBackCommand = new DelegateCommand(() => Close(true));
            RequestNextPageCommand = new DelegateCommand(() => _ = MoveBy(next: true));
            RequestPrevPageCommand = new DelegateCommand(() => _ = MoveBy(next: false));
            ToggleViewerMenuCommand = new DelegateCommand(() => IsViewerMenuVisible = !IsViewerMenuVisible);
            OnHideTocFinishedCommand = new DelegateCommand(() => _toc.MatchSome(toc => toc.OnHide()));

            ReaderSettings.PropertyChanged += OnReaderSettingsChanged;
            _fontSettings.PropertyChanged += OnFontChanged;
        }

        #region State

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public IViewerBookPositionHistory BookPositionHistory { get; }

        private double _bookPositionInPercent;
        /// <summary>
        /// Setting it moves the reader to that percent of the book (the menu's slider).
        /// </summary>
        public double BookPositionInPercent
        {
            get => _bookPositionInPercent;
            set
            {
                if (!SetProperty(ref _bookPositionInPercent, value)) return;
                EpubContainer.MatchSome(container =>
                {
                    var position = container.ExtendedPageEstimator.GetPositionForPercent(value);
                    _ = JumpTo(position, ViewerChapterLoadSource.JumpToPercent);
                });
            }
        }

        public string BookPositionText => $"{Math.Round(_bookPositionInPercent).ToString(CultureInfo.InvariantCulture)}%";

        private string _chapterLeftText = string.Empty;
        public string ChapterLeftText
        {
            get => _chapterLeftText;
            private set => SetProperty(ref _chapterLeftText, value);
        }

        private Option<ProcessedChapter> _currentChapter;
        public Option<ProcessedChapter> CurrentChapter
        {
            get => _currentChapter;
            private set => SetProperty(ref _currentChapter, value);
        }

        private Option<EpubPosition> _currentEpubPosition;
        public Option<EpubPosition> CurrentEpubPosition
        {
            get => _currentEpubPosition;
            private set => SetProperty(ref _currentEpubPosition, value);
        }

        public Option<IExtendedEpubContainer> EpubContainer { get; private set; }

        public Option<IEpubContentService> EpubContentService { get; private set; }

        public bool HasTwoColumns => PageWidth > PageHeight;

        public Option<Guid> LocalEbookId { get; private set; }

        /// <summary>
        /// An EPUB file from outside the app (navigation parameter EpubPath), stored as a new ebook
        /// when the screen opens.
        /// </summary>
        private Option<string> _epubPath;

        public int PageHeight { get; private set; } = ViewerConsts.DefaultPageHeight;

        public int PageWidth { get; private set; } = ViewerConsts.DefaultPageWidth;

        public double PageMargin => ReaderSettings.Margins;

        public IReaderSettings ReaderSettings { get; }

        public bool EnableTouchMove => !IsViewerMenuVisible && !IsTocVisible;

        public bool MustShowStatusBar => IsViewerMenuVisible;

        public bool IsImagePreviewVisible => false;

        private bool _isTocVisible;
        public bool IsTocVisible
        {
            get => _isTocVisible;
            private set => SetProperty(ref _isTocVisible, value);
        }

        private bool _isViewerMenuVisible;
        public bool IsViewerMenuVisible
        {
            get => _isViewerMenuVisible;
            private set
            {
                if (SetProperty(ref _isViewerMenuVisible, value))
                {
                    RaisePropertyChanged(nameof(MustShowStatusBar));
                    RaisePropertyChanged(nameof(EnableTouchMove));
                }
            }
        }

        private bool _hasSelection;
        public bool HasSelection
        {
            get => _hasSelection;
            private set => SetProperty(ref _hasSelection, value);
        }

        private bool _hasLoadedContentAtLeastOnce;
        public bool HasLoadedContentAtLeastOnce
        {
            get => _hasLoadedContentAtLeastOnce;
            private set => SetProperty(ref _hasLoadedContentAtLeastOnce, value);
        }

        public bool CanChangePageWithVolumeControlKeys => ReaderSettings.ChangePagesByVolumeControls;

        private bool _isPaused;
        public bool IsPaused
        {
            get => _isPaused;
            private set => SetProperty(ref _isPaused, value);
        }

        private bool _isLoadingWebView;
        public bool IsLoadingWebView
        {
            get => _isLoadingWebView;
            set => SetProperty(ref _isLoadingWebView, value);
        }

        public IViewerJavaScriptProxy JavaScriptProxy => _javaScriptProxy;

        public bool IsRatingViewShown => false;

        /// <summary>
        /// This screen reads stored ebooks, not samples.
        /// </summary>
        public ISampleModel SampleModel => null;

        public bool IsSearchResultLayoutVisible => SearchResults != null;

        /// <summary>
        /// The reader's menu of the open book (its search searches this book); null until it is open.
        /// </summary>
        public IViewerMenuViewModel Menu
        {
            get => _menu;
            private set => SetProperty(ref _menu, value);
        }

        /// <summary>
        /// The popup over the text selected in the open book; null until it is open.
        /// </summary>
        public IViewerSelectionMenuViewModel SelectionMenu
        {
            get => _selectionMenu;
            private set => SetProperty(ref _selectionMenu, value);
        }

        /// <summary>
        /// The bar of the search result the reader went to; null while none is shown.
        /// </summary>
        public IViewerSearchResultsViewModel SearchResults
        {
            get => _searchResults;
            private set
            {
                if (SetProperty(ref _searchResults, value))
                {
                    RaisePropertyChanged(nameof(IsSearchResultLayoutVisible));
                }
            }
        }

        private Option<string> _availableAudioIcon;
        public Option<string> AvailableAudioIcon
        {
            get => _availableAudioIcon;
            private set => SetProperty(ref _availableAudioIcon, value);
        }

        /// <summary>
        /// The contents, bookmarks and quotes panel of the open book; None until it is open.
        /// </summary>
        public Option<ViewerTocViewModel> Toc
        {
            get => _toc;
            private set => SetProperty(ref _toc, value);
        }

        public ICommand GoBackCommand { get; }
        public ICommand RequestNextPageCommand { get; }
        public ICommand RequestPrevPageCommand { get; }
        public ICommand ToggleViewerMenuCommand { get; }
        public ICommand OnHideTocFinishedCommand { get; }

        #endregion

        #region Navigation

        public override void Initialize(INavigationParameters parameters)
        {
            LocalEbookId = parameters.TryGetValue(NavigationParams.LocalEbookId, out string localId) && Guid.TryParse(localId, out var id)
                ? id.Some()
                : Option.None<Guid>();
            _epubPath = parameters.TryGetValue(NavigationParams.EpubPath, out string epubPath) ? epubPath.SomeNotNull() : Option.None<string>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (EpubContainer.HasValue) return;

            _ = Open();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters) => SavePosition();

        public void OnResume() => IsPaused = false;

        public void OnSleep(bool entersBackground = false)
        {
            IsPaused = true;
            SavePosition();
        }

        public override void Destroy() => Dispose();

        /// <summary>
        /// Opens the book; a file that is no EPUB (or a broken one) is told in a toast and the
        /// reader closes.
        /// </summary>
        private async Task Open()
        {
            try
            {
                await OpenBook();
            }
            catch (Exception e)
            {
                this.LogError($"{nameof(Open)} failed", e);
                IsLoading = false;
                _container.Resolve<Dialogs.IDialogService>().ShowToast(StringResources.err_invalid_epub);
                Close(false);
            }
        }

        /// <summary>
        /// Opens the ebook's EPUB, lists its contents and loads the chapter at the ebook's open
        /// position (the first chapter when it has none); once shown, the book's bookmarks and
        /// quotes are synced (those made on another install come into its contents).
        /// </summary>
        private async Task OpenBook()
        {
            if (!LocalEbookId.HasValue && _epubPath.HasValue)
            {
                LocalEbookId = await Import(_epubPath.ValueOrFailure());
            }

            var ebook = LocalEbookId.FlatMap(id => _realmFactory.UseRepository<IPublicationRepository, Option<IEbook>>(r => r.GetEbookById(id)));
            var path = ebook.FlatMap(e => _publicationFileService.GetEpubAbsolutePath(e).WithoutException());
            if (!path.HasValue) return;

            IsLoading = true;
            DomainEvents.CurrentOpenEpubChanged.Publish(LocalEbookId);
            var container = new ExtendedEpubContainer(new EpubFileBookData(path.ValueOrFailure(), ebook.FlatMap(e => e.Key).Map(key => key.Key)));
            EpubContainer = Option.Some<IExtendedEpubContainer>(container);
            EpubContentService = Option.Some<IEpubContentService>(new EpubContentService(container, _storageManager, _publicationFileService, _contentLoader));
            _chapters = container.GetToc();

            var title = ebook.Map(e => e.Title).ValueOr(string.Empty);
            var toc = new ViewerTocViewModel(LocalEbookId, Option.None<ViewerTocItemModel>(), title);
            toc.UpdateToc(_chapters.Select(chapter => new ViewerTocItemModel((chapter as Chapter)?.NcxItem ?? new TocItem(), chapter)), Option.None<ViewerTocItemModel>());
            toc.NavigationRequestedStream.Subscribe(item => item.Match(
                tocItem => _ = Load(new ChapterLoadParameters(tocItem.Chapter, ViewerChapterLoadSource.TableOfContents), true),
                () => IsTocVisible = false));
            toc.NavigateToFragmentStream.Subscribe(fragment => _ = JumpTo(EpubPosition.decodePosition(fragment.Position), ViewerChapterLoadSource.TableOfContents));
            Toc = toc.Some();

            var search = new EpubSearchEngine(EpubContentService.ValueOrFailure(), (chapter, offset) => container.GetPercentForPosition(chapter, offset),
                () => new Core.Epub.Reader.HTMLParserFactory().Create());
            var menu = new ViewerMenuViewModel(this, _container.Resolve<IViewerNavigationService>(), Option.Some<IEpubSearchEngine>(search), _chapters);
            menu.NavigationRequestStream.Subscribe(OnMenuNavigation);
            menu.RequestJumpToSearchResultStream.Subscribe(ShowSearchResult);
            Menu = menu;
            SelectionMenu = new ViewerSelectionMenuViewModel(this, LocalEbookId.ValueOrFailure(), _textFragmentService, _container);
            AvailableAudioIcon = _container.Resolve<IViewerAudioIconService>().IconForAvailableAudioFormat(LocalEbookId);
            var id = LocalEbookId.ValueOrFailure();
            var session = _container.Resolve<IViewerReadingSessionManager, Guid, IViewerBookProgressTracker>(id, _container.Resolve<IViewerBookProgressTracker, Guid>(id));
            await session.StartMeasuringTime();
            _readingSession = session.Some();

            var openPosition = ebook.FlatMap(e => e.OpenPosition).Map(EpubPosition.decodePosition);
            await openPosition.Match(
                position => JumpTo(position, ViewerChapterLoadSource.LoadEpub, rememberCurrent: false),
                () => Load(new ChapterLoadParameters(_chapters.First(), ViewerChapterLoadSource.LoadEpub), false));
            IsLoading = false;
            _container.Resolve<ISyncRequestController>().RequestSyncPublicationTextFragments(id, TextFragmentSyncDelay);
        }

        /// <summary>
        /// Stores an outside EPUB as a new ebook: its title (the file's name when the book names
        /// none) and authors from its package file, its size and MD5 hash.
        /// </summary>
        private async Task<Option<Guid>> Import(string path)
        {
            var metadata = await Task.Run(() =>
            {
                using var book = new ExtendedEpubContainer(new EpubFileBookData(path, Option.None<Core.Utils.Encryption.EncryptionKey>()));
                return book.Structure.Meta;
            });
            byte[] hash;
            using (var file = File.OpenRead(path))
            {
                hash = System.Security.Cryptography.MD5.HashData(file);
            }

            var title = string.IsNullOrEmpty(metadata?.Title) ? Path.GetFileNameWithoutExtension(path) : metadata.Title;
            var info = new ImportEpubInfo(path, new FileInfo(path).Length, hash, title, metadata?.Author ?? string.Empty);
            return await _container.Resolve<IImportEpubService>().Import(info);
        }

        /// <summary>
        /// Leaves the reader: the position is kept in the ebook's record and, unless told not to,
        /// the book's meta (with the position) is queued for sync.
        /// </summary>
        private void Close(bool sync)
        {
            SavePosition();
            if (sync)
            {
                _container.Resolve<ISyncRequestController>().RequestSyncPublicationMeta();
            }

            _container.Resolve<INativeNavigationService>().GoBack();
        }

        public void CloseViewWithoutSync() => Close(false);

        private void OnMenuNavigation(MenuTargetNavigation target)
        {
            switch (target)
            {
                case MenuTargetNavigation.Back:
                    Close(true);
                    break;
                case MenuTargetNavigation.Toc:
                    IsTocVisible = true;
                    break;
                case MenuTargetNavigation.Viewer:
                    IsViewerMenuVisible = false;
                    break;
                case MenuTargetNavigation.Player:
                    // The book's audio takes over from the place read (the player's activity swaps for this one).
                    SavePosition();
                    LocalEbookId.MatchSome(id => Events.Viewer.ViewerEvents.SwitchToPlayerRequest.Publish(id, false));
                    break;
            }
        }

        /// <summary>
        /// Goes to a search result chosen in the menu and shows the bar that steps through the other
        /// results; the menu closes.
        /// </summary>
        private void ShowSearchResult(SearchResults results)
        {
            var bar = new ViewerSearchResultsViewModel(results, ReaderSettings, () => SearchResults = null);
            bar.RequestNavigationToSearchResultStream.Subscribe(result => _ = JumpTo(result.Position, ViewerChapterLoadSource.SearchResult));
            SearchResults = bar;
            IsViewerMenuVisible = false;
            _ = JumpTo(results.NavigationTarget.Position, ViewerChapterLoadSource.SearchResult);
        }

        private void SavePosition()
        {
            if (_isClosed) return;

            CurrentEpubPosition.MatchSome(position =>
                LocalEbookId.MatchSome(id => _realmFactory.UseRepository<IPublicationRepository>(r =>
                    r.GetEbookById(id).MatchSome(ebook => ebook.SaveLocalPosition(EpubPosition.encodeLastPos(position.chapterIndex, position.position))))));
        }

        #endregion

        #region Content

        /// <summary>
        /// Loads the chapter at an encoded position: the chapter of its spine index, at its file
        /// offset.
        /// </summary>
        private Task JumpTo(EpubPosition position, ViewerChapterLoadSource source, bool rememberCurrent = true)
        {
            var chapter = _chapters.FirstOrDefault(c => c.SpineIndex == position.chapterIndex) ?? _chapters.First();
            return Load(new ChapterLoadParameters(chapter, source, Option.Some<EpubTargetPosition>(new FileOffsetPosition(position.position))), rememberCurrent);
        }

        private async Task MoveBy(bool next)
        {
            await CurrentChapter.Match(chapter =>
            {
                if (next ? !chapter.IsLastChunk : !chapter.IsFirstChunk)
                {
                    return Load(new ChapterLoadParameters(chapter.SourceChapter, next ? ViewerChapterLoadSource.NextChunk : ViewerChapterLoadSource.PreviousChunk), false);
                }

                var neighbour = next ? chapter.SourceChapter.GetNextFileChapter() : chapter.SourceChapter.GetPrevFileChapter();
                return neighbour == null
                    ? Task.CompletedTask
                    : Load(new ChapterLoadParameters(neighbour, next ? ViewerChapterLoadSource.NextChapter : ViewerChapterLoadSource.PreviousChapter), false);
            }, () => Task.CompletedTask);
        }

        /// <summary>
        /// Loads a chunk through the content service and shows it: a new chunk is written into the
        /// page, a target in the chunk shown is scrolled to. A jump (contents, bookmark, percent)
        /// first puts the position left into the history.
        /// </summary>
        private async Task Load(ChapterLoadParameters parameters, bool rememberCurrent)
        {
            if (!EpubContentService.HasValue) return;

            if (rememberCurrent)
            {
                CurrentEpubPosition.MatchSome(position => BookPositionHistory.Push(position));
            }

            var result = await EpubContentService.ValueOrFailure().LoadChunkContent(parameters, CurrentChapter);
            result.MatchSome(Show);
            IsTocVisible = false;
        }

        private void Show(ContentLoadResult result)
        {
            var chapter = result.RequestedChapter;
            CurrentChapter = chapter.Some();
            var offset = result.TargetPosition is FileOffsetPosition target && chapter.CurrentChunk.HasFilePosition(target.Offset)
                ? target.Offset
                : chapter.CurrentChunk.StartFileOffset;
            UpdatePosition(chapter.SourceChapter, offset);

            if (result.LoadAction == ContentLoadAction.LoadHtml)
            {
                _javaScriptProxy.Eval($"document.open();document.write({JsonConvert.ToString(result.Html)});document.close();");
                ApplyFont();
                ApplyFontSize();
                ApplyPageStyle();
                _javaScriptProxy.Eval(PageScript);
                HasLoadedContentAtLeastOnce = true;
            }

            _javaScriptProxy.Eval($"var w=document.querySelector('w[fp=\"{offset}\"]');if(w){{w.scrollIntoView();}}");
        }

        private void UpdatePosition(IChapter chapter, int offset)
        {
            CurrentEpubPosition = new EpubPosition { chapterIndex = (short)chapter.SpineIndex, position = offset }.Some();
            EpubContainer.MatchSome(container =>
            {
                _bookPositionInPercent = container.GetPercentForPosition(chapter, offset);
                RaisePropertyChanged(nameof(BookPositionInPercent));
                RaisePropertyChanged(nameof(BookPositionText));
            });
            ChapterLeftText = CurrentChapter.Map(c => $"{c.Chunks.Count - c.CurrentChunkIndex - 1}").ValueOr(string.Empty);
            Toc.MatchSome(toc => toc.TocListViewModel.CurrentlyRead =
                toc.TocListViewModel.Items.LastOrDefault(item => item.Chapter.SpineIndex <= chapter.SpineIndex).SomeNotNull());
            RaisePropertyChanged(nameof(IsBookmarkOnPage));
            RaisePropertyChanged(nameof(BookmarkDescription));
        }

        public Option<(Stream, string)> GetEpubResourceContent(string path) =>
            EpubContentService.FlatMap(service => service.GetEpubResourceContent(path));

        public Option<(int, string)> GetChapterInfoForEpubPosition(EpubPosition epubPosition)
        {
            var index = Array.FindLastIndex(_chapters, c => c.SpineIndex <= epubPosition.chapterIndex);
            return index < 0 ? Option.None<(int, string)>() : (index + 1, _chapters[index].Title).Some();
        }

        public void UseLocalEbook(Action<IEbook> action) =>
            LocalEbookId.MatchSome(id => _realmFactory.UseRepository<IPublicationRepository>(r => r.GetEbookById(id).MatchSome(action)));

        #endregion

        #region Page

        public void SetPageSize(int width, int height)
        {
            PageWidth = width;
            PageHeight = height;
            RaisePropertyChanged(nameof(PageWidth));
            RaisePropertyChanged(nameof(PageHeight));
            RaisePropertyChanged(nameof(HasTwoColumns));
        }

        /// <summary>
        /// The page reports the file position of its first visible word as {"fp": n}, with the
        /// indexes of its first and last visible words among the words of the chunk shown
        /// ("first", "last"; the reading session counts them), and a
        /// selection as {"selection": true|false} (a selection made with its text, position and
        /// corners, as ViewerJavaScriptMessage reads them, for the selection popup).
        /// </summary>
        public void ProcessJavaScriptMessage(string message)
        {
            var json = JObject.Parse(message);
            if (json.TryGetValue("fp", out var fp))
            {
                CurrentChapter.MatchSome(chapter => UpdatePosition(chapter.SourceChapter, fp.Value<int>()));
                if (json.TryGetValue("first", out var first) && json.TryGetValue("last", out var last))
                {
                    _ = CountPage(first.Value<int>(), last.Value<int>());
                }
            }

            if (json.TryGetValue("selection", out var selection))
            {
                if (selection.Value<bool>())
                {
                    SelectionMenu?.UpdateSelection(ViewerJavaScriptMessage.FromJson(json));
                }

                HasSelection = selection.Value<bool>();
            }
        }

        /// <summary>
        /// A page shown: the page shown before is counted in the reading session with the time it
        /// was shown (and the session stored when progress may be reported), then the chapter of
        /// the new page is entered.
        /// </summary>
        private async Task CountPage(int first, int last)
        {
            if (!_readingSession.HasValue || !CurrentChapter.HasValue) return;

            var session = _readingSession.ValueOrFailure();
            var chapter = CurrentChapter.ValueOrFailure();
            var now = DateTimeOffsetProvider.Now;
            await CountPageShown(session, now);
            var index = (short)chapter.SourceChapter.SpineIndex;
            if (!_enteredChapter.Contains(index))
            {
                session.EnteredChapter(index, chapter.TotalWordsCount);
                _enteredChapter = index.Some();
            }

            var start = chapter.CurrentChunk.StartFileOffsetIndex;
            _pageShown = (start + first, start + last, now).Some();
        }

        private async Task CountPageShown(IViewerReadingSessionManager session, DateTimeOffset now)
        {
            if (!_pageShown.HasValue) return;

            var page = _pageShown.ValueOrFailure();
            _pageShown = Option.None<(int, int, DateTimeOffset)>();
            if (await session.UpdateWordCount(page.First, page.Last, now - page.ShownAt, true))
            {
                await session.UpdateReadingSession((int)BookPositionInPercent);
            }
        }

        private async Task FinishReading(IViewerReadingSessionManager session)
        {
            await CountPageShown(session, DateTimeOffsetProvider.Now);
            await session.FinishReadingSession((int)BookPositionInPercent);
        }

        public void ClearSelection()
        {
            HasSelection = false;
            _javaScriptProxy.Eval("window.getSelection().removeAllRanges();");
        }

        private double _touchStartX;

        public void TouchStart(double x, double y) => _touchStartX = x;

        public void TouchMove(double x, double y)
        {
        }

        /// <summary>
        /// A tap in the left or right third of the page turns it; a tap in the middle shows or
        /// hides the menu; a swipe turns the page against its direction.
        /// </summary>
        public void TouchEnd(double x, double y)
        {
            var swipe = x - _touchStartX;
            if (Math.Abs(swipe) > PageWidth / 10d)
            {
                (swipe < 0 ? RequestNextPageCommand : RequestPrevPageCommand).Execute(null);
            }
            else if (x < PageWidth / 3d)
            {
                RequestPrevPageCommand.Execute(null);
            }
            else if (x > PageWidth * 2 / 3d)
            {
                RequestNextPageCommand.Execute(null);
            }
            else
            {
                ToggleViewerMenuCommand.Execute(null);
            }
        }

        public void KeepScreenOn() => IsPaused = false;

        private void OnReaderSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IReaderSettings.FontSize))
            {
                ApplyFontSize();
            }
            else if (e.PropertyName is nameof(IReaderSettings.Margins) or nameof(IReaderSettings.LineSpacing)
                     or nameof(IReaderSettings.TextAlignment) or nameof(IReaderSettings.Mode))
            {
                ApplyPageStyle();
            }
        }

        /// <summary>
        /// The page's side margins (percent of its width), line spacing (the book's own when none
        /// is chosen), text alignment (justified, or the book's own) and the colours of the mode.
        /// </summary>
        private void ApplyPageStyle()
        {
            var mode = ReaderSettings.Mode;
            var text = mode == ViewerMode.Night ? Theme.DarkColors.PrimaryLabelTextColor
                : mode == ViewerMode.Sepia ? Constants.Colors.SepiaDark
                : Theme.LightColors.PrimaryLabelTextColor;
            var margins = ReaderSettings.Margins.ToString(CultureInfo.InvariantCulture);
            var lineHeight = ReaderSettings.LineSpacing.Map(spacing => spacing.ToString(CultureInfo.InvariantCulture)).ValueOr(string.Empty);
            var align = ReaderSettings.TextAlignment == ViewerTextAlign.Original ? string.Empty : "justify";
            _javaScriptProxy.Eval($"var s=document.body.style;s.padding='0 {margins}%';s.lineHeight='{lineHeight}';s.textAlign='{align}';" +
                                  $"s.backgroundColor='{mode.ToViewerBackgroundColor().ToRgbaHex()}';s.color='{text.ToRgbaHex()}';");
        }

        /// <summary>
        /// The page's reports through the web view's bridge: the file position of its first visible
        /// word with the indexes of its first and last visible words ({"fp", "first", "last"}) when
        /// it is shown or scrolled, and the selection as it changes (see ProcessJavaScriptMessage).
        /// </summary>
        private const string PageScript =
            "(function(){var b=window.HybridWebViewJavaScriptBridge;if(!b){return;}" +
            "function post(m){b.postMessage(JSON.stringify(m));}" +
            "function fp(n){while(n&&n.nodeName.toLowerCase()!=='w'){n=n.parentNode;}return n?+n.getAttribute('fp'):null;}" +
            "function position(){var w=document.getElementsByTagName('w'),first=-1,last=-1;" +
            "for(var i=0;i<w.length;i++){var r=w[i].getBoundingClientRect();" +
            "if(r.bottom>0&&r.top<window.innerHeight&&r.right>0&&r.left<window.innerWidth){if(first<0){first=i;}last=i;}}" +
            "if(first>=0){post({fp:fp(w[first]),first:first,last:last});}}" +
            "document.onselectionchange=function(){var s=window.getSelection();" +
            "if(!s||s.isCollapsed||!s.rangeCount){post({selection:false});return;}" +
            "var g=s.getRangeAt(0),r=g.getClientRects(),a=r[0],z=r[r.length-1];" +
            "post({selection:true,selectionText:s.toString(),selectionFp:fp(g.startContainer),startX:a.left,startY:a.top,endX:z.right,endY:z.bottom});};" +
            "window.onscroll=position;position();})();";

        private void OnFontChanged(object sender, PropertyChangedEventArgs e) => ApplyFont();

        private void ApplyFontSize() =>
            _javaScriptProxy.Eval($"document.body.style.fontSize='{ReaderSettings.FontScale.ToString(CultureInfo.InvariantCulture)}%';");

        private void ApplyFont()
        {
            var font = _fontSettings.CurrentFont;
            _javaScriptProxy.Eval(font.Kind == ViewerFontKind.Default
                ? "document.body.style.fontFamily='';"
                : $"document.body.style.fontFamily={JsonConvert.ToString(font.FamilyName)};");
        }

        #endregion

        #region Bookmarks

        /// <summary>
        /// The bookmark this page would get: the chapter's title and page, the chunk shown as its
        /// range.
        /// </summary>
        public Option<EbookBookmarkDescription> BookmarkDescription =>
            LocalEbookId.FlatMap(id => CurrentChapter.FlatMap(chapter => CurrentEpubPosition.Map(position =>
            {
                var chunk = chapter.CurrentChunk;
                var spineIndex = (short)chapter.SourceChapter.SpineIndex;
                var page = EpubContainer.Map(container => container.ExtendedPageEstimator.GetChapterStartPage(chapter.SourceChapter) + 1);
                return new EbookBookmarkDescription(id, chapter.SourceChapter.Title, position, page,
                    new EpubPosition { chapterIndex = spineIndex, position = chunk.StartFileOffset },
                    new EpubPosition { chapterIndex = spineIndex, position = chunk.EndFileOffset },
                    Option.None<Core.Audio.AudioPosition>());
            })));

        public bool IsBookmarkOnPage => BookmarkDescription.Map(_textFragmentService.IsAnyBookmarkInRange).ValueOr(false);

        public void ToggleBookmark()
        {
            BookmarkDescription.MatchSome(description => _textFragmentService.ToggleBookmark(description));
            RaisePropertyChanged(nameof(IsBookmarkOnPage));
        }

        #endregion

        /// <summary>
        /// Keeps the position, finishes the reading session, closes the contents panel and the
        /// book's files.
        /// </summary>
        public void Dispose()
        {
            SavePosition();
            if (!_isClosed)
            {
                _readingSession.MatchSome(session => _ = FinishReading(session));
            }

            _isClosed = true;
            LocalEbookId.MatchSome(_ => DomainEvents.CurrentOpenEpubChanged.Publish(Option.None<Guid>()));
            ReaderSettings.PropertyChanged -= OnReaderSettingsChanged;
            _fontSettings.PropertyChanged -= OnFontChanged;
            _toc.MatchSome(toc => toc.Dispose());
            _menu?.Dispose();
            _selectionMenu?.Dispose();
            EpubContentService.MatchSome(service => _ = service.Clear());
            EpubContainer.MatchSome(container => container.Dispose());
        }
    }
}
