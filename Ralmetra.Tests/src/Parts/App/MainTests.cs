using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Ralmetra.Constants;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Main;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The main screen's tabs: the view model over the app's tabs service.
/// </summary>
public class MainTests
{
    private MainScreenTabsService _tabs;
    private MainViewModel _main;
    private DryIocAdapter _container;

    [SetUp]
    public void SetUp()
    {
        ImmediateScheduleProvider.Instance.Init();
        _tabs = new MainScreenTabsService();
        var container = _container = new DryIocAdapter();
        container.RegisterConstant<IMainScreenTabsService>(_tabs);
        container.RegisterConstant<IMainScreenTabsController>(_tabs);
        _main = new MainViewModel(container);
    }

    [Test]
    public void Back_ReturnsOverTheVisitedTabsOnceEach_AndEndsOnDashboard()
    {
        foreach (var tab in new[] { MainScreenTab.Dashboard, MainScreenTab.Shelves, MainScreenTab.Search, MainScreenTab.Shelves })
            _main.CurrentTab = tab;

        Assert.IsTrue(_main.OnBackButtonPressed());
        Assert.AreEqual(MainScreenTab.Search, _main.CurrentTab);
        Assert.IsTrue(_main.OnBackButtonPressed());
        Assert.AreEqual(MainScreenTab.Dashboard, _main.CurrentTab);
        Assert.IsFalse(_main.OnBackButtonPressed());
    }

    [Test]
    public void Back_FromATabWithNothingBeforeIt_GoesToDashboard()
    {
        _main.CurrentTab = MainScreenTab.Catalogue;

        Assert.IsTrue(_main.OnBackButtonPressed());
        Assert.AreEqual(MainScreenTab.Dashboard, _main.CurrentTab);
        Assert.IsFalse(_main.OnBackButtonPressed());
    }

    [Test]
    public void KindleConfigurationRequest_ShowsTheShelvesWithItsParameter()
    {
        _tabs.RequestShelvesTabWithKindleConfiguration(MainScreenTab.Dashboard);

        Assert.AreEqual(MainScreenTab.Shelves, _main.CurrentTab);
        Assert.IsTrue(_main.CurrentTabParameters.Map(p => p.ContainsKey(NavigationParams.ConfigureKindle)).ValueOr(false));
    }

    [Test]
    public void TheMainPage_ShowsTheRequestedTab_AndBackLeavesTheTabThatWasPicked()
    {
        UiThread.Install();
        var view = new MainView(_main);
        foreach (var _ in Enum.GetValues<MainScreenTab>())
            view.Children.Add(new ContentPage());

        _tabs.RequestTab(MainScreenTab.Search);
        Assert.AreSame(view.Children[(int)MainScreenTab.Search], view.CurrentPage);
        view.CurrentPage = view.Children[(int)MainScreenTab.Shelves];

        Assert.IsTrue(_main.OnBackButtonPressed());
        Assert.AreSame(view.Children[(int)MainScreenTab.Search], view.CurrentPage);
    }

    [Test]
    public void TheMainPage_HandsBackToTheShownTabFirst_ThenGoesOverTheVisitedTabs()
    {
        UiThread.Install();
        var tab = new Mock<Ralmetra.Navigation.IBackNavigationAware>();
        var view = new MainView(_main, Enum.GetValues<MainScreenTab>().Select(_ => new ContentView { BindingContext = tab.Object }));
        _main.CurrentTab = MainScreenTab.Search;
        Assert.AreEqual(new[] { StringResources.MainTabDashboard, StringResources.MainTabCatalogue, StringResources.MainTabShelves, StringResources.MainTabSearch, StringResources.MainTabMainMenu },
            view.Children.Select(page => page.Title));

        tab.Setup(t => t.OnBackButtonPressed()).Returns(true);
        Assert.IsTrue(view.SendBackButtonPressed());
        Assert.AreEqual(MainScreenTab.Search, _main.CurrentTab);
        tab.Setup(t => t.OnBackButtonPressed()).Returns(false);
        Assert.IsTrue(view.SendBackButtonPressed());
        Assert.AreEqual(MainScreenTab.Dashboard, _main.CurrentTab);
    }

    [Test]
    public void AKindlePluggedInWhileTheDashboardTabIsActive_ShowsTheShelvesWithTheKindleConfiguration_NotOnceTheTabIsLeft()
    {
        _container.RegisterConstant(Mock.Of<Ralmetra.Dashboard.IDashboardViewModel>());
        _container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Kindle.IKindleAvailabilityService>(a => a.IsSupportedMobileOs()));
        _container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Kindle.IKindleDeviceDetector>(d => d.IsDeviceAttached() && d.IsValidVendorId(0x1949)));
        _container.RegisterConstant(Mock.Of<Ralmetra.Dialogs.IRalmetraDialogService>(d => d.CanConfigureKindleDialogBeOpened()));
        var dashboardTab = new Ralmetra.Dashboard.DashboardTabViewModel(_container);
        dashboardTab.OnNavigatedTo(new Prism.Navigation.NavigationParameters());

        Ralmetra.Mobile.Kindle.Events.UsbEvents.DeviceAttached.Publish(0x1234);
        Assert.AreEqual(MainScreenTab.Dashboard, _main.CurrentTab);
        Ralmetra.Mobile.Kindle.Events.UsbEvents.DeviceAttached.Publish(0x1949);
        Assert.AreEqual(MainScreenTab.Shelves, _main.CurrentTab);
        Assert.IsTrue(_main.CurrentTabParameters.Map(p => p.ContainsKey(NavigationParams.ConfigureKindle)).ValueOr(false));

        dashboardTab.OnSleep();
        _main.CurrentTab = MainScreenTab.Dashboard;
        Ralmetra.Mobile.Kindle.Events.UsbEvents.DeviceAttached.Publish(0x1949);
        Assert.AreEqual(MainScreenTab.Dashboard, _main.CurrentTab);
    }
}
