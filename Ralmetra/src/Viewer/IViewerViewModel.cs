/*
 * Declares the reader page's view model, which combines Prism navigation and lifecycle interfaces
 * with resource loading and app-state awareness. It exposes the open book's chapter, position,
 * container and content service as options. It also carries position and chapter text, page
 * geometry, visibility flags for menus and overlays, and commands for paging and closing. Touch
 * input and raw JavaScript messages arrive as method calls, and the menu, search results and
 * selection popup live in child view models.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Core.Epub;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.TextFragment;
using Ralmetra.Viewer.Sample;
using Ralmetra.ViewModels;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Viewer
{
    public interface IViewerViewModel : IViewModelBase, INotifyPropertyChanged, INavigationAware, INavigatedAware,
        IInitialize, IDestructible, IEpubResourceLoader, IAppStateAwareViewModel
    {
        bool IsLoading { get; }
        IViewerBookPositionHistory BookPositionHistory { get; }
        /// <summary>
        /// One of only two settable properties here, the other being IsLoadingWebView.
        /// </summary>
        double BookPositionInPercent { get; set; }
        string BookPositionText { get; }
        string ChapterLeftText { get; }
        Option<ProcessedChapter> CurrentChapter { get; }
        Option<EpubPosition> CurrentEpubPosition { get; }
        Option<IExtendedEpubContainer> EpubContainer { get; }
        Option<IEpubContentService> EpubContentService { get; }
        bool HasTwoColumns { get; }
        Option<Guid> LocalEbookId { get; }
        /// <summary>
        /// Width and height are ints, while the margin is a double.
        /// </summary>
        int PageHeight { get; }
        double PageMargin { get; }
        int PageWidth { get; }
        void ClearSelection();
        Option<EbookBookmarkDescription> BookmarkDescription { get; }
        bool IsBookmarkOnPage { get; }
        void ToggleBookmark();
        void CloseViewWithoutSync();
        IReaderSettings ReaderSettings { get; }
        bool EnableTouchMove { get; }
        bool MustShowStatusBar { get; }
        bool IsImagePreviewVisible { get; }
        bool IsTocVisible { get; }
        bool IsViewerMenuVisible { get; }
        bool HasSelection { get; }
        bool HasLoadedContentAtLeastOnce { get; }
        bool CanChangePageWithVolumeControlKeys { get; }
        ICommand GoBackCommand { get; }
        ICommand RequestNextPageCommand { get; }
        ICommand RequestPrevPageCommand { get; }
        ICommand ToggleViewerMenuCommand { get; }
        bool IsPaused { get; }
        void KeepScreenOn();
        bool IsLoadingWebView { get; set; }
        /// <summary>
        /// Width comes before height, matching PageWidth and PageHeight.
        /// </summary>
        void SetPageSize(int width, int height);
        /// <summary>
        /// Receives the message as a raw string rather than as a parsed IViewerJavaScriptMessage.
        /// </summary>
        void ProcessJavaScriptMessage(string message);
        /// <summary>
        /// Uses the same x, y signatures as the proxy controller's touch methods.
        /// </summary>
        void TouchStart(double x, double y);
        void TouchMove(double x, double y);
        void TouchEnd(double x, double y);
        IViewerJavaScriptProxy JavaScriptProxy { get; }
        /// <summary>
        /// Maps a position to an optional pair of an int and a string.
        /// </summary>
        Option<(int, string)> GetChapterInfoForEpubPosition(EpubPosition epubPosition);
        /// <summary>
        /// Hands the local ebook to a callback instead of returning it.
        /// </summary>
        void UseLocalEbook(Action<IEbook> action);
        bool IsRatingViewShown { get; }
        ISampleModel SampleModel { get; }
        bool IsSearchResultLayoutVisible { get; }
        /// <summary>
        /// The reader's menu of the open book; null until the book is open.
        /// </summary>
        Menu.IViewerMenuViewModel Menu { get; }
        /// <summary>
        /// The bar of the search result shown; null while none is.
        /// </summary>
        Search.IViewerSearchResultsViewModel SearchResults { get; }
        /// <summary>
        /// The popup over the selected text; null until the book is open.
        /// </summary>
        IViewerSelectionMenuViewModel SelectionMenu { get; }
        ICommand OnHideTocFinishedCommand { get; }
        Option<string> AvailableAudioIcon { get; }
    }
}
