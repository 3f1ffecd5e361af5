/*
 * Tests RecommendToFriendsViewModel: its constructors reject null arguments, and MainViewEvents
 * page-up and page-down presses are republished as RecommendToFriendsEvents only while no dialog
 * is showing. Setup opens a Realm on a fake configuration, hands it out through a mocked
 * IRealmFactory, and registers factory lambdas returning the mocks in a DryIoc adapter installed
 * as the global container. It then initialises RealmHolder and waits for it. Each key test
 * subscribes to the target event on the static EventsHub, builds the view model, publishes the
 * source event and checks a flag; TearDown disposes the Realm before its configuration.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Events.MainMenu;
using Ralmetra.Events.MainView;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Navigation;
using Ralmetra.Dialogs;
using Ralmetra.Sharing;
using Ralmetra.Core.Utils.Client;
using Moq;
using NUnit.Framework;
using Realms;

namespace Ralmetra.Tests.MainMenu.RecommendToFriends;

[TestFixture]
public class RecommendToFriendsViewModelTests
{
    readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    Realm _realm;
    FakeRealmConfig _fakeRealmConfig;

    DryIocAdapter _container;
    Mock<IAppNavigationService> _navigationService;
    Mock<IClipboardService> _clipboardService;
    Mock<IDialogService> _dialogService;
    Mock<IShareService> _shareService;
    Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
    Mock<IUnlimitedInfo> _unlimitedInfo;

    Mock<IRealmFactory> _realmFactory;

    [SetUp]
    public void Setup()
    {
        // Enabled per test because the provider is a shared instance held in a readonly field.
        _schedule.Init(isEnabled: true);

        _realmFactory = new Mock<IRealmFactory>(MockBehavior.Loose);
        _fakeRealmConfig = new FakeRealmConfig();
        // One Realm instance is created per test, and the factory mock returns that same instance
        // on every call.
        _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
        _realmFactory.Setup(x => x.GetInstance()).Returns(_realm);

        _navigationService = new Mock<IAppNavigationService>(MockBehavior.Loose);
        _clipboardService = new Mock<IClipboardService>(MockBehavior.Loose);
        _dialogService = new Mock<IDialogService>(MockBehavior.Loose);
        _shareService = new Mock<IShareService>(MockBehavior.Loose);
        _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>(MockBehavior.Loose);
        _unlimitedInfo = new Mock<IUnlimitedInfo>(MockBehavior.Loose);

        _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(_unlimitedInfo.Object);
        // An empty Optional, so the view model sees no referral URL.
        _unlimitedInfo.Setup(x => x.ReferralUrl).Returns(Optional.Option.None<string>());

        _container = new DryIocAdapter();
        // Registered as lambdas that return the current mock, so the container hands out the same
        // mock objects the test configures.
        _container.RegisterType<IRealmFactory>(() => _realmFactory.Object);
        _container.RegisterType<IAppNavigationService>(() => _navigationService.Object);
        _container.RegisterType<IClipboardService>(() => _clipboardService.Object);
        _container.RegisterType<IDialogService>(() => _dialogService.Object);
        _container.RegisterType<IShareService>(() => _shareService.Object);
        _container.RegisterType<IUnlimitedInfoRepository>(() => _unlimitedInfoRepository.Object);
        IoCContainer.ConfigureContainer(_container);

        RealmHolder.Init();
        // Blocks until RealmHolder has finished initialising, so no view model is built before it
        // is ready.
        RealmHolder.WaitForInit();
    }

    [TearDown]
    public void TearDown()
    {
        // The Realm is disposed before the fake configuration that backs it.
        _realm!.Dispose();
        _fakeRealmConfig!.Dispose();
    }

    [Test]
    public void VerifyThatRecommendToFriendsViewModelHasNullGuards()
    {
        // Arrange & Act & Assert
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(Ralmetra.MainMenu.RecommendToFriends.RecommendToFriendsViewModel));
    }

    [Test]
    public void MainViewEventsPageDownKeyPressedEventShouldPublishPageDownKeyPressed_WhenRecommendToFriendsEventsPageDownKeyPressed()
    {
        // Arrange 
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        var wasEventPublished = false;
        // Subscribed before the view model exists so the forwarded event is seen; both this
        // subscription and sut are disposed at the end of the test, so handlers on the static
        // EventsHub do not carry into later tests.
        using var subscription = EventsHub.EventsStream<RecommendToFriendsEvents.PageDownKeyPressed>()
            .Take(1)
            .Subscribe(_ => wasEventPublished = true);

        // Act
        using var sut = new Ralmetra.MainMenu.RecommendToFriends.RecommendToFriendsViewModel(_container!);
        MainViewEvents.PageDownKeyPressed.Publish();

        // Assert
        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void MainViewEventsPageDownKeyPressedEventShouldNotPublishPageDownKeyPressed_WhenRecommendToFriendsEventsPageDownKeyPressedAndIsShowingDialog()
    {
        // Arrange 
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<RecommendToFriendsEvents.PageDownKeyPressed>()
            .Take(1)
            .Subscribe(_ => wasEventPublished = true);

        // Act
        using var sut = new Ralmetra.MainMenu.RecommendToFriends.RecommendToFriendsViewModel(_container!);
        MainViewEvents.PageDownKeyPressed.Publish();

        // Assert
        Assert.IsFalse(wasEventPublished);
    }

    [Test]
    public void MainViewEventsPageUpKeyPressedEventShouldPublishPageUpKeyPressed_WhenRecommendToFriendsEventsPageUpKeyPressed()
    {
        // Arrange 
        _dialogService.Setup(x => x.IsShowingDialog).Returns(false);
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<RecommendToFriendsEvents.PageUpKeyPressed>()
            .Take(1)
            .Subscribe(_ => wasEventPublished = true);

        // Act
        using var sut = new Ralmetra.MainMenu.RecommendToFriends.RecommendToFriendsViewModel(_container!);
        MainViewEvents.PageUpKeyPressed.Publish();

        // Assert
        Assert.IsTrue(wasEventPublished);
    }

    [Test]
    public void MainViewEventsPageUpKeyPressedEventShouldNotPublishPageUpKeyPressed_WhenRecommendToFriendsEventsPageUpKeyPressedAndIsShowingDialog()
    {
        // Arrange 
        _dialogService.Setup(x => x.IsShowingDialog).Returns(true);
        var wasEventPublished = false;
        using var subscription = EventsHub.EventsStream<RecommendToFriendsEvents.PageUpKeyPressed>()
            .Take(1)
            .Subscribe(_ => wasEventPublished = true);

        // Act
        using var sut = new Ralmetra.MainMenu.RecommendToFriends.RecommendToFriendsViewModel(_container!);
        MainViewEvents.PageUpKeyPressed.Publish();

        // Assert
        Assert.IsFalse(wasEventPublished);
    }
}
