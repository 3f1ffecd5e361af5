using System.Reactive.Linq;
using Optional;
using Prism;
using Prism.Ioc;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Handlers;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Main;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Properties;
using Ralmetra.Push;
using Ralmetra.Shelf.KindleFilters;
using Ralmetra.Sync;
using Realms;
using SyncOutcome = Optional.Option<System.Guid, Ralmetra.Mobile.Sync.Errors.SynchronizationError>;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// Push messages, sync errors and the Kindle shelf in the app as the Android head starts it
/// (container, App, database with its default settings, event handlers started).
/// </summary>
public class HandlersPushKindleTests
{
    private static readonly IRealmConfig Database = new FakeRealmConfig();

    private readonly Mock<IMainScreenTabsController> _tabs = new();

    private readonly Mock<IRalmetraDialogService> _dialogs = new();

    /// <summary>The results of the app's sync manager, given before its handlers start (a throttled sync request may arrive at any time).</summary>
    private readonly System.Reactive.Subjects.Subject<SyncOutcome> _syncResults = new();

    /// <summary>
    /// The head's part: platform facts, the database, and the notification of a push message,
    /// which the user opens at once (as MainActivity takes an opened in-app link).
    /// </summary>
    private sealed class AndroidHead : IPlatformInitializer, IPushNotificationService
    {
        private readonly IMainScreenTabsController _tabs;
        private readonly IRalmetraDialogService _dialogs;

        public AndroidHead(IMainScreenTabsController tabs, IRalmetraDialogService dialogs)
        {
            _tabs = tabs;
            _dialogs = dialogs;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var container = IoCContainer.Instance;
            container.RegisterConstant(Mock.Of<IPlatformInfo>(p => p.IsDroid));
            container.RegisterConstant(Database);
            container.RegisterConstant<IPushNotificationService>(this);
            container.RegisterConstant(_tabs);
            container.RegisterConstant(_dialogs);
        }

        public void Show(Message message, PushTokenType tokenType)
        {
            if (message.ActionType == PushAction.OpenInAppUrl)
            {
                PushEvents.PushOccured.Publish();
                OpenAppUrlEventsHub.Hub.Publish(message.ActionParam);
            }
        }
    }

    [SetUp]
    public void SetUp()
    {
        _dialogs.Reset();
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        _ = new Ralmetra.App(new AndroidHead(_tabs.Object, _dialogs.Object));
        Mobile.Db.Settings.Models.AccountSettings.DefaultCountry = Mobile.I18n.Country.Poland;
        ConfigIniter.InitConfig(IoCContainer.Instance.Resolve<IRealmFactory>(), IoCContainer.Instance.Resolve<IPlatformInfo>());
        IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.ISyncManager>(m => m.SyncResultStream == _syncResults));
        EventHandlers.Init();
    }

    [TearDown]
    public void TearDown()
    {
        foreach (var handler in IoCContainer.Instance.ResolveAll<IHandleEvent>().OfType<IDisposable>()) handler.Dispose();
        Realm.DeleteRealm(Database.RealmConfiguration);
    }

    private static Message InAppUrlMessage(string url, Filter filter)
    {
        var message = Message.OpenInAppUrl("New audiobook", "Listen now", url);
        message.Version = PushProtocol.OpenInAppUrl;
        message.Filter = filter;
        return message;
    }

    [Test]
    public void AppUrlOpenedBeforeTheHandlerStarts_IsOpenedOnceItStarts()
    {
        var handler = IoCContainer.Instance.Resolve<IOpenAppUrlEventsHandler>();
        handler.Reset();

        OpenAppUrlEventsHub.Hub.Publish("promocje");
        _tabs.Verify(t => t.RequestCatalogueTab(It.IsAny<string>()), Times.Never);
        handler.Init();

        _tabs.Verify(t => t.RequestCatalogueTab(It.Is<string>(u => u.EndsWith("/promocje"))), Times.Once);
    }

    [Test]
    public void PushToTheMainScreen_ShowsTheDashboard()
    {
        PushEvents.PushToMainScreenOccured.Publish();

        _tabs.Verify(t => t.RequestTab(MainScreenTab.Dashboard), Times.Once);
    }

    [Test]
    public void Validator_RejectsANewerProtocolBeforeLookingAtTheAction()
    {
        var message = InAppUrlMessage("/x", new Filter());
        message.Version = (PushProtocol)3;

        var rejection = new PushMessageValidator(Mock.Of<IPushProperties>()).Validate(message);

        Assert.AreEqual(PushRejectionReason.IncompatibleVersion, rejection.Map(r => r.Reason).ValueOr(PushRejectionReason.UnsupportedAction));
    }

    [Test]
    public void Validator_RejectsAMessageForSignedInUsersOnADeviceNotActivated()
    {
        var properties = Mock.Of<IPushProperties>(p => p.IsActivated == Option.Some(false));
        var message = InAppUrlMessage("/x", new Filter { LoggedIn = true });

        var rejection = new PushMessageValidator(properties).Validate(message);

        Assert.AreEqual(PushRejectionReason.UserNotLoggedIn, rejection.Map(r => r.Reason).ValueOr(PushRejectionReason.UnsupportedAction));
    }

    private sealed class ShownErrors : PreparingContentErrorHandler
    {
        public readonly List<SynchronizeEvents.PreparingContentError> Shown = new();

        public bool Stopped { get; set; }

        public ShownErrors() : base(IoCContainer.Instance)
        {
        }

        public override void ShowMessage(SynchronizeEvents.PreparingContentError error)
        {
            if (Stopped) return;
            Shown.Add(error);
            PreparingContentErrorService.ErrorHandled(error);
        }
    }

    [Test]
    public void PreparingContentError_OfTheSync_IsShownOnceByThePlatformHandler()
    {
        var book = Guid.NewGuid();
        SynchronizeEvents.PreparingContentError.Publish(book, 1);
        var handler = new ShownErrors();

        handler.Init();
        SynchronizeEvents.PreparingContentError.Publish(book, 1);
        handler.Stopped = true;

        CollectionAssert.AreEqual(new[] { book, book }, handler.Shown.Select(e => e.PublicationLocalId));
    }

    [Test]
    public void KindleSync_AskedFromTheApp_IsInProgressUntilItsOwnResultComes()
    {
        var requests = new List<KindleSyncRequest>();
        using var requested = IoCContainer.Instance.Resolve<IKindleSyncRequestService>().SyncRequestedStream.Subscribe(requests.Add);
        var handler = IoCContainer.Instance.Resolve<IKindleSyncHandler>();
        var inProgress = new List<bool>();
        using var progress = handler.SyncInProgressStream.Subscribe(inProgress.Add);

        handler.HandleSync();
        KindleSyncEvents.SyncFinished.Publish(Option.Some<Guid, KindleSynchronizationError>(Guid.NewGuid()));
        KindleSyncEvents.SyncFinished.Publish(Option.None<Guid, KindleSynchronizationError>(KindleSynchronizationError.AlreadyInProgress(requests.Single().RequestId)));

        Assert.That(inProgress, Is.EqualTo(new[] { false, true, false }));
    }

    [Test]
    public void KindleShelfFilters_FollowTheStoredFilters_AndKeepOneOfNewAndRemovedOn()
    {
        var writer = IoCContainer.Instance.Resolve<ISettingsWriter>();
        writer.WriteSettings((IAccountSettings account) => account.RestoreDefaultKindleFilters());
        using var filters = IoCContainer.Instance.Resolve<IKindleShelfFiltersViewModel>();

        filters.NewFilter.IsActiveChangedCommand.Execute(null);

        Assert.Multiple(() =>
        {
            Assert.IsFalse(filters.NewFilter.IsActive);
            Assert.IsFalse(filters.RemovedFromDeviceFilter.CanBeChanged);
            Assert.IsFalse(filters.RemovedFromDeviceFilter.IsActiveChangedCommand.CanExecute(null));
            Assert.IsTrue(filters.LoadedOnDeviceFilter.IsActive);
        });
    }

    [Test]
    public void WrongPasswordOfTheSync_ShowsTheWrongPasswordDialog_WhoseLeftButtonSyncsAgain()
    {
        _dialogs.Setup(d => d.ShowWrongPasswordDialog()).Returns(Observable.Return(PasswordActionResult.LeftButtonAction));
        var requests = new List<SyncRequest>();
        using var requested = IoCContainer.Instance.Resolve<ISyncRequestService>().SyncRequestedStream.Subscribe(requests.Add);

        SynchronizeEvents.WrongPasswordError.Publish();

        _dialogs.Verify(d => d.ShowWrongPasswordDialog(), Times.Once);
        Assert.AreEqual(1, requests.Count(r => r.SyncType == SyncType.All));
    }

    [Test]
    public void MaintenanceOnTheServer_DuringASync_ShowsTheServersMessageOnce()
    {
        _dialogs.Setup(d => d.ShowMessage(It.IsAny<IMessageDialogModel>())).Returns(Observable.Never<DialogResult>());
        IoCContainer.Instance.Resolve<ISyncRequestController>().RequestSyncAll();
        var maintenance = new Ralmetra.Core.Comm.Exceptions.HttpException(555, "Back at six");
        SyncOutcome Failed() => Option.None<Guid, Ralmetra.Mobile.Sync.Errors.SynchronizationError>(Ralmetra.Mobile.Sync.Errors.SynchronizationError.GeneralError(maintenance, Guid.NewGuid()));

        _syncResults.OnNext(Failed());
        _syncResults.OnNext(Failed());

        _dialogs.Verify(d => d.ShowMessage(It.Is<IMessageDialogModel>(m => m.Message == "Back at six")), Times.Once);
    }
}
