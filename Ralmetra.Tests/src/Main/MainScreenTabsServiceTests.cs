/*
 * Tests back navigation and tab requests of the main-screen tab service. Back tests record visited
 * tabs with OnCurrentTabChanged, subscribe to TabBackNavigationStream on the immediate scheduler,
 * and then call GoBack. The subscriber reports each requested tab back as restored from
 * navigation. GoBack must return true once per expected step and false when none is left.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Main;
using NUnit.Framework;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Tests.Main;

[TestFixture]
public class MainScreenTabsServiceTests
{
    [SetUp]
    public void Setup()
    {
        ImmediateScheduleProvider.Instance.Init();
    }

    [Test]
    public void GoBack_RequestNoNavigation_WhenThereIsNoCurrentTab()
    {
        //Assign
        var service = new MainScreenTabsService();
        var wasPublished = false;

        //Act & Verify
        using var dispose = service.TabBackNavigationStream
            .ObserveOn(Scheduler.Immediate)
            .Subscribe(_ =>
            {
                wasPublished = true;
            });
        // Scheduler.Immediate runs the subscriber on the calling thread, so wasPublished already
        // reflects any emission when it is checked.
        Assert.That(service.GoBack(), Is.False);
        Assert.That(wasPublished, Is.False);
    }
        
    [Test]
    public void GoBack_RequestNoNavigation_WhenCurrentTabIsDashboard()
    {
        //Assign
        var sut = new MainScreenTabsService();
        sut.OnCurrentTabChanged(MainScreenTab.Dashboard);
        var wasPublished = false;

        //Act & Verify
        using var dispose = sut.TabBackNavigationStream
            .ObserveOn(Scheduler.Immediate)
            .Subscribe(requested =>
            {
                wasPublished = requested == MainScreenTab.Dashboard;
                sut.OnCurrentTabChanged(requested, reportAsRestoredFromNavigation: true);
            });
        Assert.That(sut.GoBack(), Is.False);
        Assert.That(wasPublished, Is.False);
    }

    /// <summary>
    /// Case one: visits Dashboard, Gift, Shelves, Dashboard go back to Shelves, Gift, Dashboard.
    /// Case two never visits Dashboard yet still ends there. Case three shows Dashboard can appear
    /// twice: from Statistics the path is Dashboard, Shelves, Gift, Dashboard.
    /// </summary>
    [TestCase(
        new[] { MainScreenTab.Dashboard, MainScreenTab.Gift, MainScreenTab.Shelves, MainScreenTab.Dashboard },
        new[] { MainScreenTab.Shelves, MainScreenTab.Gift, MainScreenTab.Dashboard }
    )]
    [TestCase(
        new[] { MainScreenTab.Gift, MainScreenTab.Statistics, MainScreenTab.Shelves, MainScreenTab.Plans },
        new[] { MainScreenTab.Shelves, MainScreenTab.Statistics, MainScreenTab.Gift, MainScreenTab.Dashboard }
    )]
    [TestCase(
        new[] { MainScreenTab.Dashboard, MainScreenTab.Gift, MainScreenTab.Shelves, MainScreenTab.Dashboard, MainScreenTab.Statistics },
        new[] { MainScreenTab.Dashboard, MainScreenTab.Shelves, MainScreenTab.Gift, MainScreenTab.Dashboard }
    )]
    public void GoBack_RequestBackNavigationOverVisitedTabsEndsAlwaysOnDashboard(MainScreenTab[] visitedTabs, MainScreenTab[] expectedTabs)
    {
        PerformNavigationTest(visitedTabs, expectedTabs);
    }
        
    /// <summary>
    /// Gift is visited twice, so the path from the second Gift goes to Shelves and then Dashboard,
    /// never back to the earlier Gift.
    /// </summary>
    [TestCase(
        new[] { MainScreenTab.Dashboard, MainScreenTab.Gift, MainScreenTab.Shelves, MainScreenTab.Gift },
        new[] { MainScreenTab.Shelves, MainScreenTab.Dashboard }
    )]
    public void GoBack_RequestBackNavigationOverVisitedTabsOnlyOnce(MainScreenTab[] visitedTabs, MainScreenTab[] expectedTabs)
    {
        PerformNavigationTest(visitedTabs, expectedTabs);
    }

    private static void PerformNavigationTest(MainScreenTab[] visitedTabs, MainScreenTab[] expectedTabs)
    {
        //Assign
        var sut = new MainScreenTabsService();
        foreach (var tab in visitedTabs)
            sut.OnCurrentTabChanged(tab);
        var index = 0;

        //Act & Verify
        Assert.Multiple(() =>
        {
            // Inside Assert.Multiple, failed assertions in the subscriber are gathered with the
            // rest, and the subscription is disposed when the lambda ends.
            using var dispose = sut.TabBackNavigationStream
                .ObserveOn(Scheduler.Immediate)
                .Subscribe(requested =>
                {
                    Assert.That(requested, Is.EqualTo(expectedTabs[index]));
                    // Reporting the tab as restored and advancing index makes the next emission
                    // compare with the next expected tab.
                    sut.OnCurrentTabChanged(requested, reportAsRestoredFromNavigation: true);
                    index++;
                });
            for (var i = 0; i < expectedTabs.Length; i++)
                Assert.That(sut.GoBack(), Is.True);

            Assert.That(sut.GoBack(), Is.False);
        });
    }

    [Test]
    public void RequestShelvesTabWithKindleConfiguration_WhenExecuted_PublishesTabRequestEvent()
    {
        //Assign
        var service = new MainScreenTabsService();
        var wasEventPublished = false;
            
        //Act
        using var dispose = service.TabRequestsStream
            .Where(request => request.Source == MainScreenTab.Plans.Some()
                              && request.Target == MainScreenTab.Shelves
                              && request.NavigationParameters.Map(navParams => navParams.ContainsKey("ConfigureKindle")).ValueOr(false))
            .Take(1)
            .Subscribe(_ =>
            {
                wasEventPublished = true;
            });
        // The filter needs Source Some(Plans), Target Shelves, and parameters containing
        // ConfigureKindle. ValueOr(false) treats absent parameters as no match.
        service.RequestShelvesTabWithKindleConfiguration(MainScreenTab.Plans);
            
        //Verify
        Assert.IsTrue(wasEventPublished);
    }
}
