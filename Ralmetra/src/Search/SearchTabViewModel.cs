using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;

namespace Ralmetra.Search
{
    /// <summary>
    /// The search tab: the search view, and the details of a see-more group over it.
    /// </summary>
    public class SearchTabViewModel : ViewModelBase, ISearchTabViewModel, IBackNavigationAware
    {
        private readonly IContainer _container;
        private readonly CompositeDisposable _subscriptions = new();

        public SearchTabViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            Search = container.Resolve<ISearchViewModel>();
            SearchDetails = container.Resolve<ISearchDetailsViewModel>();

            Search.NavigateToSearchDetailsRequestStream
                .ObserveOnUI()
                .Subscribe(item =>
                {
                    SearchDetails.Search(item);
                    ShowSearchDetailsView = true;
                })
                .DisposeWith(_subscriptions);
            SearchDetails.GoBackRequestStream
                .ObserveOnUI()
                .Subscribe(_ => CloseSearchDetails())
                .DisposeWith(_subscriptions);
        }

        public ISearchViewModel Search { get; }
        public ISearchDetailsViewModel SearchDetails { get; }

        private bool _showSearchDetailsView;

        public bool ShowSearchDetailsView
        {
            get => _showSearchDetailsView;
            set => SetProperty(ref _showSearchDetailsView, value);
        }

        /// <summary>
        /// Back closes the details first; from the search view it goes to the previous tab.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (ShowSearchDetailsView)
            {
                CloseSearchDetails();
                return true;
            }

            return _container.Resolve<IMainScreenTabsController>().GoBack();
        }

        private void CloseSearchDetails()
        {
            ShowSearchDetailsView = false;
            SearchDetails.Clear();
        }

        public void Dispose()
        {
            _subscriptions.Clear();
            Search.Dispose();
            SearchDetails.Dispose();
        }
    }
}
