/*
 * Read side of tab navigation: streams of tab requests, reselected tabs and back-navigation tabs.
 */
namespace Ralmetra.Main
{
    public interface IMainScreenTabsService
    {
        IObservable<TabNavigationRequest> TabRequestsStream { get; }
        
        IObservable<MainScreenTab> TabReselectedStream { get; }
        
        IObservable<MainScreenTab> TabBackNavigationStream { get; }
    }
}
