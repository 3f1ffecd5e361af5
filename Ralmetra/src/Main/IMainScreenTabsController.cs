/*
 * Drives main-screen tab switching. It requests a target tab, optionally naming the source, and
 * handles reselection. It opens the catalogue by URL or by an optional ebook id and an optional
 * audiobook id, and opens shelves with Kindle configuration. OnCurrentTabChanged reports a change
 * and whether back navigation is in progress; GoBack returns a bool.
 */
using Optional;

namespace Ralmetra.Main
{
    public interface IMainScreenTabsController
    {
        void RequestTab(MainScreenTab target);

        void RequestTab(MainScreenTab source, MainScreenTab target);
        
        void ReselectTab(MainScreenTab reselectedTab);
        
        void RequestCatalogueTab(string catalogueUrl, MainScreenTab source);
        
        void RequestCatalogueTab(string catalogueUrl);
        
        void RequestCatalogueTab((Option<long> EbookId, Option<long> AudiobookId) remoteIds, MainScreenTab source);
        
        void RequestShelvesTabWithKindleConfiguration(MainScreenTab source);

        void OnCurrentTabChanged(MainScreenTab tab, bool backNavInProgress);

        bool GoBack();
    }
}
