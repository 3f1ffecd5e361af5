/*
 * Checks how BookshelfOnBoardingService is constructed and how it reacts to the global
 * MainViewEvents.BookShelfOpened event. Each constructor argument is rejected when null. A double
 * publish of the bookshelf event must lead to only one onboarding-eligibility check. The service
 * is built against the shared IoCContainer.Instance, with the target supplied as a mock.
 */
using System;
using Ralmetra.Controls;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.MainView;
using Ralmetra.Interop;
using Ralmetra.Mobile.Authentication;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.IoC;
using Ralmetra.Shelf;
using Ralmetra.Tests.Core.TestUtils;
using Moq;
using Ralmetra.Drawer;
using NUnit.Framework;
using Assert = Ralmetra.Tests.Core.TestUtils.NUnitAssertExtension;

namespace Ralmetra.Tests.Shelf;

[TestFixture]
public class BookshelfOnBoardingServiceTests
{
    private const int FiltersOnBoardingVersionCode = 3110003;

    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private Mock<IAppInfoStorage> _appInfoStorage;
    private Mock<IAppInfoService> _appInfoService;
    private Mock<IOnBoardingService> _onBoardingService;
    private Mock<IBookshelfOnBoardingTarget> _target;
    private Mock<IViewWrapper> _view;
    [Test]
    public void Ctor_ThrowsArgumentNullException_WhenContainerIsNull()
    {
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() => new BookshelfOnBoardingService(null, _target.Object));
    }

    [Test]
    public void Ctor_ThrowsArgumentNullException_WhenOnBoardingTargetsIsNull()
    {
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() => new BookshelfOnBoardingService(IoCContainer.Instance, null));
    }

    /// <summary>
    /// CanShowOnBoarding returns false, so no view is involved. The only observable effect of
    /// handling the event is therefore the call count on that mock.
    /// </summary>
    [Test]
    public void Ctor_OnlyFirstEventHandled_WhenBookShelfOpenedCalledTwice()
    {
        // Arrange
        _onBoardingService
            .Setup(x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>()))
            .Returns(false); // CanShowOnBoarding is false so the view will not be shown

        // The using declaration disposes the service when the test method exits.
        using var sut = CreateSut();

        // Act
        MainViewEvents.BookShelfOpened.Publish();
        // The second publish must leave the count at one, which Times.Once below asserts. A count
        // of two would mean the service handles every bookshelf opening rather than only the
        // first.
        MainViewEvents.BookShelfOpened.Publish();

        // Assert
        _onBoardingService.Verify(
            x => x.CanShowOnBoarding(It.IsAny<OnBoardingKind>()),
            Times.Once);
    }

    /// <summary>
    /// The service always gets the global container instance, so any test using it shares whatever
    /// that container holds.
    /// </summary>
    private BookshelfOnBoardingService CreateSut()
    {
        return new BookshelfOnBoardingService(IoCContainer.Instance, _target.Object);
    }
}
