using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Constants;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Main
{
    /// <summary>
    /// Switches the main screen's tabs on request and keeps the tabs the user went through, so going
    /// back returns over them, each visited tab once (at its latest visit), and ends on Dashboard.
    /// </summary>
    public class MainScreenTabsService : IMainScreenTabsService, IMainScreenTabsController
    {
        private readonly object _sync = new object();
        private readonly List<MainScreenTab> _visitedTabs = new List<MainScreenTab>();
        private readonly ISubject<TabNavigationRequest> _tabRequests = new Subject<TabNavigationRequest>();
        private readonly ISubject<MainScreenTab> _tabReselected = new Subject<MainScreenTab>();
        private readonly ISubject<MainScreenTab> _tabBackNavigation = new Subject<MainScreenTab>();

        public IObservable<TabNavigationRequest> TabRequestsStream => _tabRequests.AsObservable();

        public IObservable<MainScreenTab> TabReselectedStream => _tabReselected.AsObservable();

        public IObservable<MainScreenTab> TabBackNavigationStream => _tabBackNavigation.AsObservable();

        public void RequestTab(MainScreenTab target) => Request(Option.None<MainScreenTab>(), target, Option.None<INavigationParameters>());

        public void RequestTab(MainScreenTab source, MainScreenTab target) => Request(source.Some(), target, Option.None<INavigationParameters>());

        public void ReselectTab(MainScreenTab reselectedTab) => _tabReselected.OnNext(reselectedTab);

        public void RequestCatalogueTab(string catalogueUrl, MainScreenTab source) =>
            Request(source.Some(), MainScreenTab.Catalogue, Parameters(NavigationParams.CatalogueUrl, catalogueUrl));

        public void RequestCatalogueTab(string catalogueUrl) =>
            Request(Option.None<MainScreenTab>(), MainScreenTab.Catalogue, Parameters(NavigationParams.CatalogueUrl, catalogueUrl));

        public void RequestCatalogueTab((Option<long> EbookId, Option<long> AudiobookId) remoteIds, MainScreenTab source)
        {
            var parameters = new NavigationParameters();
            remoteIds.EbookId.MatchSome(id => parameters.Add(NavigationParams.RemoteEbookId, id));
            remoteIds.AudiobookId.MatchSome(id => parameters.Add(NavigationParams.RemoteAudiobookId, id));
            Request(source.Some(), MainScreenTab.Catalogue, Option.Some<INavigationParameters>(parameters));
        }

        public void RequestShelvesTabWithKindleConfiguration(MainScreenTab source) =>
            Request(source.Some(), MainScreenTab.Shelves, Parameters(NavigationParams.ConfigureKindle, true));

        /// <summary>
        /// A tab the user went to moves to the end of the visited tabs; a tab restored by going back
        /// is already there.
        /// </summary>
        public void OnCurrentTabChanged(MainScreenTab tab, bool backNavInProgress)
        {
            if (backNavInProgress)
            {
                return;
            }

            lock (_sync)
            {
                _visitedTabs.Remove(tab);
                _visitedTabs.Add(tab);
            }
        }

        /// <summary>
        /// Leaves the current tab for the one visited before it, or for Dashboard when none was;
        /// false on Dashboard with nothing visited before it, so the caller handles the back press.
        /// </summary>
        public bool GoBack()
        {
            MainScreenTab target;
            lock (_sync)
            {
                if (_visitedTabs.Count == 0 || (_visitedTabs.Count == 1 && _visitedTabs[0] == MainScreenTab.Dashboard))
                {
                    return false;
                }

                _visitedTabs.RemoveAt(_visitedTabs.Count - 1);
                target = _visitedTabs.Count > 0 ? _visitedTabs[_visitedTabs.Count - 1] : MainScreenTab.Dashboard;
            }

            _tabBackNavigation.OnNext(target);
            return true;
        }

        private void Request(Option<MainScreenTab> source, MainScreenTab target, Option<INavigationParameters> parameters) =>
            _tabRequests.OnNext(new TabNavigationRequest(source, target, parameters));

        private static Option<INavigationParameters> Parameters(string key, object value) =>
            Option.Some<INavigationParameters>(new NavigationParameters { { key, value } });
    }
}
