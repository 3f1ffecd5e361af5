using System.Reactive.Linq;
using Optional;
using Prism.Ioc;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Shelf;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Kindle.Notification;
using Ralmetra.Mobile.Kindle.Sync;
using Ralmetra.Mobile.Platform;
using Prism;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Tests.Parts.Mobi;
using StubServer;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// Kindle pairing on the phone, in the app as the Android head starts it against the book service
/// stand-in: a temporary folder stands for the mounted Kindle.
/// </summary>
public class KindlePairingTests
{
    private const string SerialNumber = "G000K91234567890";
    /// <summary>The stand-in's id of its first book.</summary>
    private const long BookId = 1;

    private string _folder;
    private string _kindle;
    private BookServer _server;

    /// <summary>
    /// The phone's main thread: the test's own while the app's process lives; afterwards what an
    /// ended process asked for is not carried out.
    /// </summary>
    private static Action<Action> _mainThread = _ => { };

    /// <summary>
    /// The phone's Android, carrying out the app's service starts; one for the test process, as
    /// every host that handles requests gets them all.
    /// </summary>
    private static readonly Lazy<AndroidHost.AndroidRuntime> Phone = new(() =>
    {
        var runtime = new AndroidHost.AndroidRuntime(typeof(KindleTransferService).Assembly);
        runtime.HandleRequests(action => _mainThread(action));
        return runtime;
    });

    /// <summary>
    /// The head's Kindle parts: the core and catalogue connections, the notifications, the cover converter and
    /// the HTTP handlers (DroidContainerIniter registers them) and Android's folder picker, where the user picks the Kindle's storage.
    /// </summary>
    private sealed class KindleHead : AppStartTests.AndroidHead
    {
        private readonly int _port;
        private readonly string _kindle;

        public KindleHead(int port, string kindle)
        {
            _port = port;
            _kindle = kindle;
        }

        public override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterTypes(containerRegistry);
            IoCContainer.Instance.RegisterType<IKindleCoreConnection>(() => new ServerConnection(_port));
            IoCContainer.Instance.RegisterType<IKindleCatalogueConnection>(() => new Ralmetra.Mobile.Sync.Connection.ExtendedCatalogueConnection("127.0.0.1", _port, 30000));
            // Ralmetra.Kindle.Sync keeps its connection factory once per process, bound to the first container: this test's own.
            IoCContainer.Instance.RegisterType<IKindleConnectionFactory>(() => new KindleConnectionFactory(IoCContainer.Instance));
            IoCContainer.Instance.RegisterConstant(Mock.Of<IKindleDirectoryManager>(m => m.Pick() == Observable.Return(Option.Some(_kindle))));
            var notifications = new Mock<IKindleNotificationHelper>();
            notifications.Setup(n => n.CreateGeneralNotificationBuilder()).Returns(() => new AndroidX.Core.App.NotificationCompat.Builder(global::Android.App.Application.Context));
            IoCContainer.Instance.RegisterConstant(notifications.Object);
            IoCContainer.Instance.RegisterConstant<Ralmetra.Kindle.Sync.Download.Cover.IKindleCoverConverter>(new Ralmetra.Droid.DroidCoverConverter());
            IoCContainer.Instance.RegisterConstant<Ralmetra.Kindle.Common.IKindleHttpHandlerFactory>(new Ralmetra.Droid.Native.DroidHttpHandlerFactory());
        }
    }

    private sealed class ServerConnection : CoreWrapper, IKindleCoreConnection
    {
        public ServerConnection(int port) : base("127.0.0.1", port, "/svc/sync/core.aspx")
        {
        }
    }

    [SetUp]
    public void SetUp()
    {
        _folder = Directory.CreateTempSubdirectory("kindle-pairing").FullName;
        _kindle = "file://" + Directory.CreateDirectory(Path.Combine(_folder, "kindle", "documents")).Parent!.FullName;
        Phone.Value.StartProcess(Path.Combine(_folder, "data"));
        _mainThread = action => action();
        _server = new BookServer(LocalHttpServer.FreePort(), Directory.CreateDirectory(Path.Combine(_folder, "server")).FullName, "jan", "secret");
        AppStartTests.Start(_server, new KindleHead(_server.Port, _kindle));
    }

    [TearDown]
    public void TearDown()
    {
        _wizardEnd.Dispose();
        // The Kindle database (the head's, one for the test process) forgets the pairing and books.
        IoCContainer.Instance.Resolve<IKindleRealmFactory>().WithRealm(realm => realm.Write(() =>
        {
            realm.RemoveAll<KindlePublication>();
            realm.RemoveAll<Ralmetra.Kindle.Db.Settings.Models.KindleConfig>();
        }));
        // The process ends: a transfer service still running goes with it.
        global::Android.App.Application.Context.StopService(new global::Android.Content.Intent(global::Android.App.Application.Context, typeof(KindleTransferService)));
        _mainThread = _ => { };
        AppStartTests.Stop(_server, _folder);
    }

    private static IActionButtonInfo Button => Mock.Of<IActionButtonInfo>();

    /// <summary>The app started and signed in with the stand-in's account, its Kindle sync service started.</summary>
    private static void SignIn()
    {
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<IKindleAutoSyncService>().Init();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("jan", "secret", 7, Core.Comm.Domain.PLAY, Option.None<string>()));
    }

    /// <summary>The wizard (whose end is counted in closed) taken through its folder and serial number steps.</summary>
    private IConfigureKindleViewModel PairThroughTheWizard(Action closed)
    {
        var wizard = IoCContainer.Instance.Resolve<IConfigureKindleViewModel>();
        _wizardEnd = new System.Reactive.Disposables.CompositeDisposable(
            EventsHub.EventsStream<KindleEvents.ConfigureKindleCloseRequested>().Subscribe(_ => closed()),
            System.Reactive.Disposables.Disposable.Create(((Ralmetra.ViewModels.IViewModelBase)wizard).Destroy));

        wizard.PickDirectoryViewModel.ButtonClickCommand.Execute(Button);
        Assert.AreEqual((int)KindleSubMenuKind.SerialNumber, wizard.ViewIndex);
        wizard.SerialNumberViewModel.SerialNumber = SerialNumber;
        wizard.SerialNumberViewModel.ButtonClickCommand.Execute(Button);
        return wizard;
    }

    private IDisposable _wizardEnd = System.Reactive.Disposables.Disposable.Empty;

    [Test]
    public void PairingAKindleBySerialNumber_StoresTheDevice_AndTheShelfsKindleViewSendsAndRemovesAPickedBook()
    {
        SignIn();
        // The bookshelf as the shelves tab shows it, open while the wizard runs.
        using var bookshelf = IoCContainer.Instance.Resolve<Ralmetra.Shelf.IBookshelfViewModel>();
        using var shelf = bookshelf.KindleBookshelfViewModel;
        var closed = 0;

        PairThroughTheWizard(() => closed++);

        var settings = IoCContainer.Instance.Resolve<IKindleSettingsReader>();
        Assert.Multiple(() =>
        {
            Assert.AreEqual(1, closed);
            Assert.AreEqual(SerialNumber, settings.GetSettings(config => config.SerialNumber).ValueOr(string.Empty));
            Assert.IsTrue(settings.GetSettings(config => config.DeviceId).Exists(id => id > 0));
            Assert.AreEqual(_kindle, settings.GetSettings(config => config.DeviceRootPath).ValueOr(string.Empty));
            Assert.AreEqual(SerialNumber, File.ReadAllText(Path.Combine(_kindle.Substring("file://".Length), "documents", "ralmetra_settings.dat")));
            Assert.IsTrue(shelf.KindleModeEnabled, "the shelf is not in Kindle mode after the wizard");
        });

        // A new book of the stand-in's Kindle list (a MOBI file carrying another id), brought to the Kindle shelf by its pull,
        // is tapped on the shelf's Kindle view and sent.
        File.WriteAllBytes(Path.Combine(_folder, "server", "lalka.mobi"), MobiBooks.RalmetraBook());
        _server.Library.Scan();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAccountSettings account) => account.RestoreDefaultKindleFilters());
        var kindleView = (KindleView)new Ralmetra.Shelf.BookshelfView { BindingContext = bookshelf }.FindByName("KindleView");
        var results = new List<bool>();
        using var transferred = IoCContainer.Instance.Resolve<IKindleTransferHandler>().TransferResultStream.Subscribe(result => results.Add(result.HasValue));
        var azw = Path.Combine(_kindle.Substring("file://".Length), "documents", BookId + ".azw");

        kindleView.RefreshCommand.Execute(null);
        Tap(kindleView, BookId);
        Send(kindleView);

        Assert.AreEqual(new[] { true }, results);
        Assert.IsTrue(File.Exists(azw));
        Assert.AreEqual(new[] { BookId }, IoCContainer.Instance.Resolve<IKindleDevice>().ListRalmetraPublications(_kindle).Select(p => p.RemoteId));
        Assert.AreEqual(KindlePublicationModelState.Selected, shelf.Publications.Single().State, "the sent book is not shown on the Kindle");

        // Unpicked and sent again, it leaves the Kindle.
        Tap(kindleView, BookId);
        Send(kindleView);

        Assert.AreEqual(new[] { true, true }, results);
        Assert.IsFalse(File.Exists(azw));

        // Taken off the Kindle, it is a book removed from it: that filter turned off hides it.
        Assert.AreEqual(1, shelf.Publications.Count);
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAccountSettings account) => account.ToggleKindleFilter(Ralmetra.Mobile.Common.Data.KindleShelfFilterKind.RemovedFromDevice));
        Assert.IsEmpty(shelf.Publications, "the book removed from the Kindle is shown");
    }

    /// <summary>A tap on the book's row of the Kindle view, as its item template makes it.</summary>
    private static void Tap(KindleView view, long remoteId)
    {
        Assert.IsTrue(view.IsVisible && view.AreAnyPublications, "the Kindle view shows no books");
        var list = Microsoft.Maui.VisualTreeElementExtensions.GetVisualTreeDescendants(view).OfType<Microsoft.Maui.Controls.CollectionView>().Single();
        var row = (Microsoft.Maui.Controls.View)list.ItemTemplate.CreateContent();
        row.BindingContext = view.Publications.Cast<Ralmetra.Shelf.Kindle.Publication.IKindlePublicationModel>().Single(p => p.Publication.RemoteId == remoteId);
        row.Parent = list;
        var tap = row.GestureRecognizers.OfType<Microsoft.Maui.Controls.TapGestureRecognizer>().Single();
        tap.Command.Execute(tap.CommandParameter);
    }

    private static void Send(KindleView view) =>
        ((Microsoft.Maui.Controls.IButtonController)Microsoft.Maui.VisualTreeElementExtensions.GetVisualTreeDescendants(view).OfType<Microsoft.Maui.Controls.Button>()
            .Single(b => b.Text == Ralmetra.Mobile.Localization.StringResources.SettingsKindleSync)).SendClicked();

    [Test]
    public void AKindleBeyondTheAccountsKindleLimit_IsActivatedOnceTheRecycleStepFreesASlot()
    {
        // Another Kindle of the account holds its one slot.
        _server.KindleLimit = 1;
        new ServerConnection(_server.Port).ActivateDevice(System.Text.Encoding.UTF8.GetBytes("jan"), System.Text.Encoding.UTF8.GetBytes("secret"),
            System.Text.Encoding.UTF8.GetBytes("Kindle||Kindle||G000K90000000000||Kindle"));
        SignIn();
        var closed = 0;

        var wizard = PairThroughTheWizard(() => closed++);

        Assert.AreEqual((int)KindleSubMenuKind.RecycleDevice, wizard.ViewIndex);
        wizard.DeviceRecycleViewModel.RecycleDeviceCommand.Execute(Button);
        Assert.AreEqual(1, closed);
        Assert.IsTrue(IoCContainer.Instance.Resolve<IKindleSettingsReader>().GetSettings(config => config.DeviceId).Exists(id => id > 0));
    }

    [Test]
    public void KindleSync_AskedFromTheApp_IsRunByTheKindleSyncManager()
    {
        var requestId = Guid.NewGuid();
        var syncManager = new Mock<IKindleSyncManager>();
        syncManager.Setup(m => m.Synchronize(It.IsAny<KindleSyncRequest>()))
            .Returns(Observable.Return(Option.Some<Guid, Kindle.Sync.Errors.KindleSynchronizationError>(requestId)));
        IoCContainer.Instance.RegisterConstant(syncManager.Object);
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<IKindleAutoSyncService>().Init();

        IoCContainer.Instance.Resolve<IKindleSyncHandler>().HandleSync(requestId);

        syncManager.Verify(m => m.Synchronize(It.Is<KindleSyncRequest>(r => r.RequestId == requestId)), Times.Once);
    }
}

/// <summary>
/// The Kindle setup steps' pages from their XAML, over the app's resources.
/// </summary>
public class KindleStepViewsTests
{
    private sealed class Platform : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry) =>
            IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Common.IPlatformInfo>(p => p.IsDroid));
    }

    [SetUp]
    public void SetUp()
    {
        StartContainer();
        Microsoft.Maui.Controls.Application.Current = new Ralmetra.App(new Platform());
    }

    [TearDown]
    public void TearDown() => Microsoft.Maui.Controls.Application.Current = null;

    /// <summary>
    /// The app's container as the head starts it, with work run at once on the calling thread.
    /// </summary>
    internal static void StartContainer()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
    }

    [Test]
    public void RetryButtonOfTheCheckConnectionStep_ReportsItsClickWithTheStepsMessageAndItsText()
    {
        IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.IConnectivity>(c => !c.IsConnected));
        using var viewModel = new Ralmetra.Shelf.Kindle.CheckConnection.CheckConnectionViewModel(IoCContainer.Instance);
        var view = new Ralmetra.Shelf.Kindle.CheckConnection.CheckConnectionView { BindingContext = viewModel };
        var clicks = new List<Ralmetra.Mobile.Common.Events.AnalyticsEvents.LogEvent>();
        using var analytics = EventsHub.EventsStream<Ralmetra.Mobile.Common.Events.AnalyticsEvents.LogEvent>().Subscribe(clicks.Add);
        KindleEvents.CheckConnectionRequested.Publish(Ralmetra.Shelf.Kindle.CheckConnection.NetworkRestoredKindleAction.RecycleDevice, message: "No connection");

        var retry = (Ralmetra.Controls.SimpleButton)view.FindByName("RetryButton");
        retry.Command.Execute(retry.CommandParameter);

        var click = clicks.Single(e => e.Name == "kindle_configure_view_action_clicked");
        Assert.AreEqual("No connection", click.Parameters["title"]);
        Assert.AreEqual(retry.Text, click.Parameters["description"]);
    }
}

/// <summary>
/// The setup wizard's steps joined as the app registers them, over stand-ins of the Kindle
/// managers.
/// </summary>
public class KindleWizardTests
{
    private const string RootPath = "file:///kindle";
    private Mock<IKindleUserManager> _userManager;
    private Mock<IKindleActivationWorkflow> _activation;
    private Mock<IKindleSerialNumberManager> _serialNumbers;
    private Mock<IKindleRealmFactory> _kindleRealm;
    private IConfigureKindleViewModel _wizard;

    [SetUp]
    public void SetUp()
    {
        KindleStepViewsTests.StartContainer();
        _userManager = new Mock<IKindleUserManager>();
        _activation = new Mock<IKindleActivationWorkflow>();
        _serialNumbers = new Mock<IKindleSerialNumberManager>();
        _kindleRealm = new Mock<IKindleRealmFactory>();
        var container = IoCContainer.Instance;
        container.RegisterConstant(_userManager.Object);
        container.RegisterConstant(_activation.Object);
        container.RegisterConstant(_serialNumbers.Object);
        container.RegisterConstant(_kindleRealm.Object);
        container.RegisterConstant(Mock.Of<IAppConfigProvider>(p => p.UserName == Option.Some("jan") && p.Password == Option.Some("secret")));
        container.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.IConnectivity>(c => c.IsConnected));
        _serialNumbers.Setup(m => m.StoreSerialNumberInFile(RootPath, It.IsAny<Ralmetra.Kindle.Common.Data.KindleDeviceSerialNumber>()))
            .Returns(Option.Some(RootPath + "/documents/ralmetra_settings.dat"));
        _wizard = container.Resolve<IConfigureKindleViewModel>();
    }

    [TearDown]
    public void TearDown() => ((Ralmetra.ViewModels.IViewModelBase)_wizard).Destroy();

    private static Core.Comm.Packets.Responses.Unlimited.ActivationUnlimitedResponse Activated() => new() { DeviceId = 3 };

    private void EnterSerialNumber(string serialNumber)
    {
        _wizard.SerialNumberViewModel.SetPath(RootPath);
        _wizard.SerialNumberViewModel.SerialNumber = serialNumber;
        _wizard.SerialNumberViewModel.ButtonClickCommand.Execute(Mock.Of<IActionButtonInfo>());
    }

    [Test]
    public void ActivationWithoutNetwork_ShowsTheCheckConnectionStep_WhoseRetryActivatesTheKindle()
    {
        _userManager.SetupSequence(m => m.ActivateKindleDevice(It.IsAny<Ralmetra.Kindle.Common.Data.KindleDeviceSerialNumber>(), "jan", "secret"))
            .Returns(Option.None<Core.Comm.Packets.Responses.Unlimited.ActivationUnlimitedResponse, DeviceActivationError>(DeviceActivationError.NoNetworkAvailable))
            .Returns(Option.Some<Core.Comm.Packets.Responses.Unlimited.ActivationUnlimitedResponse, DeviceActivationError>(Activated()));

        EnterSerialNumber("G000K91234567890");
        Assert.AreEqual((int)KindleSubMenuKind.CheckConnection, _wizard.ViewIndex);
        _activation.Verify(a => a.Activate(It.IsAny<IKindleActivationPayload>()), Times.Never);

        _wizard.CheckConnectionViewModel.RetryCommand.Execute(Mock.Of<IActionButtonInfo>());

        _activation.Verify(a => a.Activate(It.Is<IKindleActivationPayload>(p => (string)p.SerialNumber == "G000K91234567890" && p.Response.DeviceId == 3)), Times.Once);
    }

    [Test]
    public void AnotherKindleThanTheRecordedOne_IsAddedBeforeItIsActivated()
    {
        _kindleRealm.Setup(f => f.UseRepository(It.IsAny<Func<IKindleSettingsRepository, Option<string>>>())).Returns(Option.Some("G000K90000000000"));
        _userManager.Setup(m => m.ActivateKindleDevice(It.IsAny<Ralmetra.Kindle.Common.Data.KindleDeviceSerialNumber>(), "jan", "secret"))
            .Returns(Option.Some<Core.Comm.Packets.Responses.Unlimited.ActivationUnlimitedResponse, DeviceActivationError>(Activated()));

        EnterSerialNumber("G000K91234567890");
        Assert.AreEqual((int)KindleSubMenuKind.AddDevice, _wizard.ViewIndex);
        _userManager.Verify(m => m.ActivateKindleDevice(It.IsAny<Ralmetra.Kindle.Common.Data.KindleDeviceSerialNumber>(), It.IsAny<string>(), It.IsAny<string>()), Times.Never);

        _wizard.AddKindleDeviceViewModel.AddDeviceCommand.Execute(Mock.Of<IActionButtonInfo>());

        _activation.Verify(a => a.Activate(It.IsAny<IKindleActivationPayload>()), Times.Once);
    }
}
