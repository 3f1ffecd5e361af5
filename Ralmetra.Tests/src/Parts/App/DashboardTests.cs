using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Microsoft.Maui.Controls;
using Optional;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dashboard;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Shelf.Publication;
using Ralmetra.Tests.Parts.Books;
using Realms;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The dashboard: the app started as the Android head starts it, synced with the book service
/// stand-in, and the dashboard's panel rules and services.
/// </summary>
public class DashboardTests
{
    private BookServer _server;

    [SetUp]
    public void SetUp()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
    }

    /// <summary>
    /// Started as AppStartTests starts it (the app's own AppIniter, the server setting pointing at
    /// the stand-in), with a stored user whose device the stand-in activated; the personalized lists
    /// come from the stand-in's Api3 over HTTPS, as the app reaches it.
    /// </summary>
    [Test]
    public void AfterSync_TheDashboardShowsHeaderStats_TheBookReadLast_TheUnpaidAccountsPanel_AndTheServicesLists()
    {
        var folder = Directory.CreateTempSubdirectory("dashboard").FullName;
        File.WriteAllBytes(Path.Combine(folder, "book.epub"), TestEpub.Create().ToArray());
        _server = new BookServer(LocalHttpServer.FreePort(), folder, "jan", "secret");
        var app = AppStartTests.Start(_server, new AppStartTests.AndroidHead());
        try
        {
            var container = IoCContainer.Instance;
            container.Resolve<IAppIniter>().PreInit().Wait();
            var core = new CoreWrapper("127.0.0.1", _server.Port, "/svc/sync/core.aspx");
            long deviceId = core.ActivateDevice(Encoding.UTF8.GetBytes("jan"), Encoding.UTF8.GetBytes("secret"), Encoding.UTF8.GetBytes("phone")).DeviceId;
            container.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
                config.SaveSignUpConfig("jan", "secret", deviceId, Domain.Ralmetra, Option.None<string>()));
            RegisterWhatTheStartLacks(container);

            var requestId = Guid.NewGuid();
            var synced = container.Resolve<ISyncManager>().Synchronize(SyncRequest.SyncAllRequest(requestId)).Wait();
            Assert.That(synced.Match(id => id.ToString(), e => e.ToString()), Is.EqualTo(requestId.ToString()));
            var book = _server.Library.Books.Single();
            // The user reads the book that sync brought in (opening it downloads it and records the access).
            var realmFactory = container.Resolve<IRealmFactory>();
            realmFactory.WithRealm(realm => realm.Write(() =>
            {
                var publication = realmFactory.GetRealmRepository<IPublicationSyncRepository>(realm).GetPublicationByRemoteId(book.Id).ValueOr(() => null);
                publication.UpdateDownloadProgress(100);
                publication.UpdateLastAccess(DateTimeOffset.UtcNow.Some());
            }));

            // The stored user's start shows the main screen, whose first tab is the dashboard page (its
            // Android layout, on a phone).
            SetDevice(Mock.Of<Microsoft.Maui.Devices.IDeviceInfo>(d => d.Platform == Microsoft.Maui.Devices.DevicePlatform.Android
                && d.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone));
            app.NavigateToInitialPage();
            var main = (Ralmetra.Main.MainView)((NavigationPage)app.GetWindow(app).Page).CurrentPage;
            var page = (DashboardTabView)main.CurrentView.ValueOr(() => null);
            string Shown(Ralmetra.Controls.Effects.UiId id) => Microsoft.Maui.VisualTreeElementExtensions.GetVisualTreeDescendants(page).OfType<Label>()
                .Single(label => Ralmetra.Controls.Effects.Automation.GetUiId(label) == id).Text;

            var lists = page.FindByName<Ralmetra.Controls.DashboardPersonalizedListsView>("PersonalizedListsView");
            string[] Listed() => ((IEnumerable<Ralmetra.Mobile.Db.PersonalizedLists.Models.PersonalizedPublicationListDto>)lists.ItemsSource)
                .SelectMany(list => list.Publications).Select(publication => publication.Title).ToArray();
            var listed = StoreSearchTests.WaitFor(Listed, titles => titles.Length > 0);
            // The unpaid account's panel, as its code-built template shows it: its texts, and its button asks for its action.
            var requested = new List<PanelAction>();
            using var panelActions = EventsHub.EventsStream<DashboardViewEvents.PanelActionRequested>().Subscribe(e => requested.Add(e.Kind));
            var offer = Microsoft.Maui.VisualTreeElementExtensions.GetVisualTreeDescendants(page).OfType<Button>()
                .Single(button => Ralmetra.Controls.Effects.Automation.GetUiId(button) == Ralmetra.Controls.Effects.UiId.SubscriptionInfoActionButton);
            offer.Command.Execute(null);

            Assert.Multiple(() =>
            {
                Assert.AreEqual(new[] { book.Title }, listed);
                Assert.AreEqual((StringResources.DustOnShelves, StringResources.FindTimeToRead),
                    (Shown(Ralmetra.Controls.Effects.UiId.HeaderTitleLabel), Shown(Ralmetra.Controls.Effects.UiId.HeaderValueLabel)));
                Assert.AreEqual(new[] { book.Title },
                    page.FindByName<Ralmetra.Controls.FastListView>("LastReadList").ItemsSource.Cast<IPublicationModel>().Select(model => model.Title).ToArray());
                Assert.IsTrue(page.FindByName<VisualElement>("LastReadGrid").IsVisible);
                Assert.AreEqual((StringResources.AbonamentChooseThousandsEbooks, StringResources.AbonamentReadWithoutLimitsRalmetra, StringResources.AbonamentPlayTrial),
                    (Shown(Ralmetra.Controls.Effects.UiId.SubscriptionInfoTitleLabel), Shown(Ralmetra.Controls.Effects.UiId.SubscriptionInfoDescriptionLabel), offer.Text));
                Assert.AreEqual(new[] { PanelAction.PriceList }, requested);
                Assert.AreEqual(new[] { PanelAction.OpenCatalogue, PanelAction.PriceList },
                    Actions(page.FindByName<Ralmetra.Controls.ItemsStack>("PanelsStack").Children.Select(panel => (IDashboardPanelModel)((BindableObject)panel).BindingContext)));
            });
        }
        finally
        {
            SetDevice(null);
            AppStartTests.Stop(_server, folder);
        }
    }

    /// <summary>
    /// What the app's start does not register yet: the connection to the stand-in (plain HTTP), the
    /// sync's services and the host's services it asks for, and the shelf's recently-read filter and
    /// publication models, here reduced to what the dashboard asks of them.
    /// </summary>
    private void RegisterWhatTheStartLacks(IContainer container)
    {
        Sync.SyncServices.Register(container, _server.Port);
        container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected));
        container.RegisterConstant(new Mock<Ralmetra.Core.Utils.Client.Log.ILogService>().Object);
        container.RegisterConstant(new Mock<ILayoutInfo>().Object);
        container.RegisterConstant(new Mock<IPublicationFileService>().Object);
        container.RegisterConstant(Mock.Of<ICoverDownloadService>(c => c.CoverDownloadedStream == Observable.Never<CoverDownloadItem>()));
        container.RegisterConstant(new Mock<ISynchrobookService>().Object);
        var availability = new Mock<IPublicationAvailabilityService>();
        availability.Setup(a => a.AvailableRecentlyRead(It.IsAny<IPublicationRepository>(), It.IsAny<int>()))
            .Returns((IPublicationRepository repository, int maxCount) => repository.GetAllDownloadedAndAccessedPublications().Take(maxCount).ToList());
        container.RegisterConstant(availability.Object);
        var models = new Mock<IPublicationModelFactory>();
        models.Setup(f => f.BuildFromPublications(It.IsAny<IEnumerable<IPublication>>(), It.IsAny<bool>()))
            .Returns((IEnumerable<IPublication> publications, bool _) => publications
                .Select(p => Mock.Of<IPublicationModel>(m => m.Publication == p && m.Title == p.Title)).ToList());
        container.RegisterConstant(models.Object);
    }

    private static void SetDevice(Microsoft.Maui.Devices.IDeviceInfo device) =>
        typeof(Microsoft.Maui.Devices.DeviceInfo).GetMethod("SetCurrent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Invoke(null, new object[] { device });

    private static IContainer NewContainer()
    {
        var container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        IoCContainer.ConfigureContainer(container);
        return container;
    }

    private static Mock<IUnlimitedInfo> Info(UnlimitedState state, UnlimitedError error = UnlimitedError.OK, int expiresInDays = -30)
    {
        var info = new Mock<IUnlimitedInfo>();
        info.SetupGet(i => i.State).Returns(state);
        info.SetupGet(i => i.ErrorCode).Returns(error);
        info.SetupGet(i => i.LocalExpirationTime).Returns(DateTimeOffset.UtcNow.AddDays(expiresInDays));
        info.Setup(i => i.GetUnlimitedAccess()).Returns(UnlimitedAccess.Revoked);
        return info;
    }

    private static PanelAction[] Actions(IEnumerable<IDashboardPanelModel> panels) =>
        panels.OfType<ActionPanel>().Select(panel => panel.Action.ValueOr((PanelAction)(-1))).ToArray();

    [TestCase(UnlimitedState.NEW_USER, null, PanelAction.PriceList)]
    [TestCase(UnlimitedState.REJECTED, "google-play", PanelAction.OpenGpSubscriptions)]
    [TestCase(UnlimitedState.REJECTED, "card", PanelAction.ChangePaymentMethod)]
    [TestCase(UnlimitedState.TERMINATED, null, PanelAction.ExtendSubscription)]
    [TestCase(UnlimitedState.WORD_LIMIT_REACHED, null, PanelAction.BuyPages)]
    public void TheSubscriptionState_CallsForItsPanel(UnlimitedState state, string transferMethod, PanelAction expected)
    {
        var info = Info(state);
        info.SetupGet(i => i.TransferMethod).Returns(transferMethod.SomeNotNull());

        Assert.AreEqual(new[] { expected }, Actions(info.Object.DashboardPanels()));
    }

    [Test]
    public void ARunningTrial_OffersToBuy_UnlessTheClockWasTurnedBack_ThenItAsksForASync()
    {
        NewContainer().RegisterConstant(Mock.Of<ISettingsReader>());
        var info = Info(UnlimitedState.TRIAL, expiresInDays: 3);
        Assert.AreEqual(new[] { PanelAction.PriceList }, Actions(info.Object.DashboardPanels()));

        info.SetupGet(i => i.LocalTimestampUtc).Returns(DateTimeOffset.UtcNow.AddDays(1));
        Assert.AreEqual(new[] { PanelAction.Sync }, Actions(info.Object.DashboardPanels()));
    }

    [Test]
    public void TheErrorPanel_ShowsForServerErrorsWithoutAPanelOfTheirOwn()
    {
        Assert.IsTrue(DashboardPanels.ErrorPanel(Info(UnlimitedState.PERIOD, UnlimitedError.DEVICE_BLOCKED).Object).CanShow());
        Assert.IsFalse(DashboardPanels.ErrorPanel(Info(UnlimitedState.PERIOD, UnlimitedError.DEVICE_COUNT).Object).CanShow());
        Assert.IsFalse(DashboardPanels.ErrorPanel(Info(UnlimitedState.PERIOD).Object).CanShow());
    }

    [Test]
    public void AtTheDeviceLimit_ADeviceIsRecycled_UnlessThePlanAllowsNoDeviceOfThisKind_AndTheRecycleRunsUntilItEnds()
    {
        var recycling = new Subject<bool>();
        NewContainer().RegisterConstant(Mock.Of<IDeviceManager>(d => d.IsRecycling == recycling));
        var info = Info(UnlimitedState.PERIOD, UnlimitedError.DEVICE_COUNT);
        info.SetupGet(i => i.MaxTabletCount).Returns(2);
        Assert.AreEqual(new[] { PanelAction.UpgradeSubscription }, Actions(new[] { DashboardPanels.DeviceLimitReachedPanel(info.Object, Core.Comm.Push.DeviceKind.Phone) }));
        var panel = DashboardPanels.DeviceLimitReachedPanel(info.Object, Core.Comm.Push.DeviceKind.Tablet);
        Assert.IsTrue(panel.CanShow());

        panel.Command.Execute(null);
        recycling.OnNext(true);
        Assert.IsTrue(panel.InProgress);
        recycling.OnNext(false);

        Assert.AreEqual(new[] { PanelAction.RecycleDevice }, Actions(new[] { panel }));
        Assert.IsFalse(panel.InProgress);
    }

    [Test]
    public void TheNeedSyncPanel_AsksForASync_AndStaysInProgressUntilTheSyncEnds()
    {
        var synchronizing = new BehaviorSubject<bool>(false);
        NewContainer().RegisterConstant(Mock.Of<ISyncManager>(s => s.IsSynchronizing == synchronizing));
        var panel = new NeedSyncPanel();
        var requested = new List<PanelAction>();
        using var _ = panel.CommandRequest.Subscribe(requested.Add);

        panel.Command.Execute(null);
        synchronizing.OnNext(true);
        Assert.IsTrue(panel.InProgress);
        synchronizing.OnNext(false);

        Assert.IsFalse(panel.InProgress);
        Assert.AreEqual(new[] { PanelAction.Sync }, requested);
    }

    [Test]
    public void ThePanelService_EmitsTheShownPanels_AndForwardsOnlyTheLatestPanelsActions()
    {
        var container = NewContainer();
        container.RegisterConstant<IRealmFactory>(RealmFactory.Create(new FakeRealmConfig()));
        var secondsPerDay = new Dictionary<int, double> { [0] = 600 };
        container.RegisterConstant(Mock.Of<ITimeStatsService>(t => t.StatsForPeriod(It.IsAny<uint>()) == secondsPerDay));
        var service = new DashboardPanelService(Mock.Of<IPlatformInfo>(p => p.DeviceKind == Core.Comm.Push.DeviceKind.Phone));
        var requested = new List<PanelAction>();
        using var _ = EventsHub.EventsStream<DashboardViewEvents.PanelActionRequested>().Subscribe(e => requested.Add(e.Kind));

        var first = service.ProvidePanels(Info(UnlimitedState.NEW_USER).Object).Wait().ToList();
        var latest = service.ProvidePanels(Info(UnlimitedState.NEW_USER).Object).Wait().ToList();
        first.OfType<IActionPanel>().Last().Command.Execute(null);
        latest.OfType<IActionPanel>().Last().Command.Execute(null);

        Assert.AreEqual(new[] { PanelAction.OpenCatalogue, PanelAction.PriceList }, Actions(first));
        Assert.IsFalse(((IUserStatsPanel)first[0]).IsEmpty);
        Assert.AreEqual(new[] { PanelAction.PriceList }, requested);
    }

    private static (DashboardViewModel Dashboard, Mock<IDashboardPanelService> Panels, Mock<IPersonalizedListsService> Lists, Mock<IAppConfig> Config)
        Dashboard(IObservable<bool> synchronizing, int storedLists)
    {
        var container = NewContainer();
        container.RegisterConstant<IRealmFactory>(RealmFactory.Create(new FakeRealmConfig()));
        var config = new Mock<IAppConfig>();
        container.RegisterConstant(Mock.Of<ISettingsRepository>(r => r.AppConfig == config.Object));
        container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Db.Unlimited.IUnlimitedInfoRepository>(r => r.GetCurrent() == Info(UnlimitedState.NEW_USER).Object));
        container.RegisterConstant(Mock.Of<IPublicationRepository>());
        container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Db.PersonalizedLists.IPersonalizedListsRepository>());
        container.RegisterConstant(Mock.Of<ISyncManager>(s => s.IsSynchronizing == synchronizing));
        container.RegisterConstant(Mock.Of<IPublicationNotificationService>(n => n.PublicationForceRefreshStream == Observable.Never<Guid>()
            && n.TrashesChangeStream == Observable.Never<Unit>() && n.PublicationRemovedStream == Observable.Never<Unit>()));
        container.RegisterConstant(Mock.Of<ICoverDownloadService>(c => c.CoverDownloadedStream == Observable.Never<CoverDownloadItem>()));
        var header = Observable.Return(("title", "value"));
        container.RegisterConstant(Mock.Of<IHeaderStatsService>(h => h.LoadInfo() == header));
        container.RegisterConstant(Mock.Of<IPublicationAvailabilityService>(a =>
            a.AvailableRecentlyRead(It.IsAny<IPublicationRepository>(), It.IsAny<int>()) == Enumerable.Empty<IPublication>()));
        container.RegisterConstant(Mock.Of<IPublicationModelFactory>(f =>
            f.BuildFromPublications(It.IsAny<IEnumerable<IPublication>>(), It.IsAny<bool>()) == Enumerable.Empty<IPublicationModel>()));
        var panels = new Mock<IDashboardPanelService>();
        panels.Setup(p => p.ProvidePanels(It.IsAny<IUnlimitedInfo>())).Returns(Observable.Return(Enumerable.Empty<IDashboardPanelModel>()));
        container.RegisterConstant(panels.Object);
        var list = Mock.Of<Ralmetra.Mobile.Db.PersonalizedLists.Models.IPersonalizedPublicationList>(l =>
            l.Title == "list" && l.Publications == new List<Ralmetra.Mobile.Db.PersonalizedLists.Models.IPersonalizedPublication>());
        var lists = new Mock<IPersonalizedListsService>();
        lists.Setup(l => l.GetAllValidLocal(It.IsAny<Ralmetra.Mobile.Db.PersonalizedLists.IPersonalizedListsRepository>()))
            .Returns(Enumerable.Repeat(new Ralmetra.Mobile.Db.PersonalizedLists.Models.PersonalizedPublicationListDto(list), storedLists).ToList());
        lists.Setup(l => l.Refresh()).Returns(Observable.Return(Unit.Default));
        container.RegisterConstant(lists.Object);
        return (new DashboardViewModel(container), panels, lists, config);
    }

    [Test]
    public void WhileTheDashboardIsActive_TheEndOfASync_ReloadsThePanels()
    {
        var synchronizing = new Subject<bool>();
        var (dashboard, panels, _, _) = Dashboard(synchronizing, 1);
        using var _ = dashboard;

        dashboard.OnBecomeActive();
        synchronizing.OnNext(true);
        panels.Verify(p => p.ProvidePanels(It.IsAny<IUnlimitedInfo>()), Times.Never);
        synchronizing.OnNext(false);
        dashboard.OnBecomeInactive();
        synchronizing.OnNext(false);

        panels.Verify(p => p.ProvidePanels(It.IsAny<IUnlimitedInfo>()), Times.Once);
    }

    [Test]
    public void StoredListsAreShown_WithoutFetching_UntilTheUserLogsIn()
    {
        var (dashboard, _, lists, config) = Dashboard(Observable.Never<bool>(), 1);
        using var _ = dashboard;

        dashboard.OnNavigatedTo();
        lists.Verify(l => l.Refresh(), Times.Never);
        config.Setup(c => c.IsUserLoggedIn).Returns(true);
        config.Raise(c => c.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs(nameof(IAppConfig.IsUserLoggedIn)));

        lists.Verify(l => l.Refresh(), Times.Once);
        Assert.AreEqual(new[] { "list" }, dashboard.PersonalizedListItems.Select(l => l.Title).ToArray());
    }

    [Test]
    public void WithoutStoredLists_NavigatingToTheDashboard_FetchesThem()
    {
        var (dashboard, _, lists, _) = Dashboard(Observable.Never<bool>(), 0);
        using var _ = dashboard;

        dashboard.OnNavigatedTo();

        lists.Verify(l => l.Refresh(), Times.Once);
        Assert.IsTrue(dashboard.CanShowPersonalizedList);
    }

    [Test]
    public void StoredLists_AreExpired_OnceTheFirstOfThemExpires_AndWhenNoneIsStored()
    {
        var container = NewContainer();
        Ralmetra.Mobile.Db.MobileDbModuleConfiguration.ConfigureContainer(container);
        var realmFactory = RealmFactory.Create(new FakeRealmConfig());
        container.RegisterConstant<IRealmFactory>(realmFactory);
        var service = new PersonalizedListsService(container);
        void Store(params int[] expiresInHours) => realmFactory.WithRealm(realm =>
            realmFactory.GetRealmRepository<Ralmetra.Mobile.Db.PersonalizedLists.IPersonalizedListsRepository>(realm).ImportPersonalizedLists(expiresInHours
                .Select(hours => new Ralmetra.Core.Api3.Personalization.PersonalizedList { Title = "list", ExpirationUtc = DateTime.UtcNow.AddHours(hours) }).ToList()));

        Assert.IsTrue(service.IsExpired());
        Store(2, 1);
        Assert.IsFalse(service.IsExpired());
        Store(2, -1);
        Assert.IsTrue(service.IsExpired());
    }
}
