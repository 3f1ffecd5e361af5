/*
 * Declares the contents screen with three tabs for contents, bookmarks and quotes, each with its
 * own list model. It publishes two navigation streams, one for an optional contents entry and one
 * for a bookmark or quote fragment. It has show and hide hooks, a position and a go-back flag, and
 * UpdateToc receives all entries together with an optional single entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// The explicit values 0, 1 and 2 keep each tab's number fixed even if the members are
    /// reordered.
    /// </summary>
    public enum ViewerTocTab
    {
        Toc        = 0,
        Bookmarks  = 1,
        Quotes     = 2,
    }
    
    public interface IViewerTocViewModel : IDisposable
    {
        IEnumerable<SelectableItem<ViewerTocTab>> TocTabs { get; }
        string Title { get; }
        ICommand GoBackCommand { get; }
        ICommand SwitchTabCommand { get; }
        SelectableItem<ViewerTocTab> SelectedTab { get; }
        /// <summary>
        /// Typed as the concrete TocListViewModel, unlike the interface-typed bookmark and quote
        /// lists.
        /// </summary>
        TocListViewModel TocListViewModel { get; }
        IBookmarkListViewModel BookmarkListViewModel { get; }
        IQuoteListViewModel QuoteListViewModel { get; }

        /// <summary>
        /// An empty option is a valid value on this stream.
        /// </summary>
        IObservable<Option<ViewerTocItemModel>> NavigationRequestedStream { get; }
        IObservable<ITextFragmentItemModel> NavigateToFragmentStream { get; }
        bool ShowContent { get; }
        int Position { get; }
        bool CanGoBack { get; }
        IEnumerable< IViewerTab> Tabs { get; }
        ViewerMode Mode { get; }
        void OnShow();
        void OnHide();
        void UpdateToc(IEnumerable<ViewerTocItemModel> items, Option<ViewerTocItemModel> item);
    }
}
