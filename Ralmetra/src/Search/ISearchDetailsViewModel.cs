/*
 * Declares the search details screen, which takes a see-more item to search, keeps its results in
 * an observable range collection, and offers load-more and back commands. GoBackRequestStream
 * emits Unit when going back is requested. The screen is disposable and a parallax screen.
 */
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.UI;
using Ralmetra.Search.Items;
using MvvmHelpers;

namespace Ralmetra.Search
{
    public interface ISearchDetailsViewModel : ISearchViewModelBase<ObservableRangeCollection<ISearchItem>, ISearchItem>,
        IDisposable, IParallaxScreen
    {
        IObservable<Unit> GoBackRequestStream { get; }
        string Header { get; }
        void Clear();
        void Search(ISearchResultSeeMoreItem item);
        bool IsSearching { get; }
        public ICommand LoadMoreCommand { get; }
        public ICommand GoBackCommand { get; }
    }
}
