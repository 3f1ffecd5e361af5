/*
 * Tests SearchOnBoardingService: its constructor must reject a null container or a null target
 * with ArgumentNullException. A helper checks that opening search publishes a search-bar
 * onboarding-shown event. Before each test, Setup initialises the immediate scheduler and builds a
 * new DryIoc adapter holding a mocked onboarding service. It then configures the global container
 * with that adapter, so IoCContainer.Instance passed to the service carries the mock.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DryIoc;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Events;
using Ralmetra.Events.MainView;
using Ralmetra.Search;
using Ralmetra.Tests.BookCards;
using Ralmetra.Controls;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Core.Utils.Client;
using Moq;
using NUnit.Framework;
using System;

namespace Ralmetra.Tests.Search;

[TestFixture]
public class SearchOnBoardingServiceTests
{
    /// <summary>
    /// The immediate provider is shared by every test, so it is re-initialised in Setup rather than
    /// recreated.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IOnBoardingService> _onBoardingService = null!;
    private Mock<ISearchOnBoardingTarget> _searchOnBoardingTarget = null!;

    [SetUp]
    public void Setup()
    {
        //arrange
        _schedule.Init();

        // SetupAllProperties lets the mock remember values the service assigns to its properties.
        _onBoardingService = new Mock<IOnBoardingService>().SetupAllProperties();
        _onBoardingService.Setup(x => x.LockTouch());
        _onBoardingService.Setup(x => x.UnlockTouch());

        _searchOnBoardingTarget = new Mock<ISearchOnBoardingTarget>().SetupAllProperties();

        var dryIocAdapter = new DryIocAdapter();
        // The factory returns the same mock instance on every resolve, so calls made through the
        // container land on the mock the tests hold.
        dryIocAdapter.RegisterType(() => _onBoardingService.Object);

        IoCContainer.ConfigureContainer(dryIocAdapter);
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        // assert
        Assert.Throws<ArgumentNullException>(() => new SearchOnBoardingService(null!, _searchOnBoardingTarget.Object, TimeSpan.Zero));
    }

    [Test]
    public void Constructor_OnBoardingTargetsIsNull_ThrowsArgumentNullException()
    {
        // assert
        Assert.Throws<ArgumentNullException>(() => new SearchOnBoardingService(IoCContainer.Instance, null!, TimeSpan.Zero));
    }

    /// <summary>
    /// Builds the service against the container configured in Setup.
    /// </summary>
    private ISearchOnBoardingService CreateSut() => new SearchOnBoardingService(IoCContainer.Instance, _searchOnBoardingTarget.Object, TimeSpan.Zero);

    private void AssertOnBoardingShownEventWasPublished()
    {
        // arrange
        var wasPublished = false;
        // Take(1) ends the subscription after the first search bar hint shown, so events raised by
        // later tests cannot flip a flag captured here; the subscription must exist before
        // publishing or the event is missed.
        EventsHub.EventsStream<UiEvents.OnBoardingShown>().Where(e => e.Kind == OnBoardingKind.SearchBar).Take(1).Subscribe(_ => { wasPublished = true; });

        // act
        using (CreateSut())
        {
            // Publishing inside the using block means the service is not yet disposed when the
            // event arrives.
            MainViewEvents.SearchOpened.Publish();
        }

        // assert
        Assert.IsTrue(wasPublished);
    }
}
