/*
 * Declares the reader menu's view model, which pairs several commands with observable streams of
 * the same purpose. These cover navigation targets, jumping to the previous position or to a book
 * percent, and toggling the bottom text. It also holds an in-menu text search, whose results sit
 * in an observable collection and whose flags cover progress, empty results and clearing. Back
 * presses and closing of the view are handled through methods.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Epub;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.UI;
using Ralmetra.Viewer.Search;

namespace Ralmetra.Viewer.Menu
{
    /// <summary>
    /// Lets a source publish requests to jump to a set of search results.
    /// </summary>
    public interface ISearchSourceNavigation
    {
        IObservable<SearchResults> RequestJumpToSearchResultStream { get; }
    }
    /// <summary>
    /// Targets that NavigationRequestStream can carry.
    /// </summary>
    public enum MenuTargetNavigation
    {
        Back,
        Viewer,
        Toc,
        Player
    }

    /// <summary>
    /// Values carried by ToggleMenuBottomTextStream.
    /// </summary>
    public enum BottomMenuText
    {
        Left,
        Right
    }

    public interface IViewerMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        IObservable<MenuTargetNavigation> NavigationRequestStream { get; }
        ICommand NavigateCommand { get; }
        ICommand ShowSettingsCommand { get; }
        /// <summary>
        /// Back-reference to the viewer model, whose Menu property is typed as this interface.
        /// </summary>
        IViewerViewModel Viewer { get; }
        IObservable<Unit> RequestJumpToPreviousPositionStream { get; }
        ICommand RequestJumpToPreviousPositionCommand { get; }
        IObservable<double> RequestJumpToBookPercentStream { get; }
        ICommand RequestJumpToBookPercentCommand { get; }
        IObservable<BottomMenuText> ToggleMenuBottomTextStream { get; }
        ICommand ToggleMenuBottomTextCommand { get; }
        IReaderSettings Settings { get; }
        bool IsSearchActive { get; }
        ICommand ActivateSearchCommand { get; }
        ICommand ToggleBookmarkCommand { get; }
        string SearchText { get; set; }
        ICommand ClearSearchTextCommand { get; }

        /// <summary>
        /// Only the result list is a collection, and it can be observed for changes.
        /// </summary>
        ExtendedObservableCollection<EpubTextSearchResult> Results { get; }
        ICommand RequestJumpToSearchResultCommand { get; }
        void DeactivateSearch();
        bool CanClearSearch { get; }
        bool HandleBackPressed();
        bool HasNoSearchResults { get; }
        bool ShowSearchProgress { get; }

        void HandleCloseView();
        string NoSearchResultText { get; }
    }
}
