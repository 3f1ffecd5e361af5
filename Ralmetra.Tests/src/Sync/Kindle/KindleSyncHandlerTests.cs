/*
 * Tests that the Kindle sync handler reports progress through SyncInProgressStream: true once
 * HandleSync is called, and false after a SyncFinished event arrives for the same sync id. Each
 * test builds a fresh DryIoc container, adds a mocked IKindleSyncRequestController, and passes the
 * container to the handler. The immediate schedule provider makes stream values arrive
 * synchronously, so assertions can run straight after the triggering call.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Sync.Kindle;

[TestFixture]
public class KindleSyncHandlerTests
{
    /// <summary>
    /// Immediate scheduling lets the ObserveOn calls below deliver on the calling thread before the
    /// next statement runs.
    /// </summary>
    private readonly IScheduleProvider _scheduleProvider = ImmediateScheduleProvider.Instance;
    private IContainer _container;
    private Mock<IKindleSyncRequestController> _kindleSyncRequestController;

    private void ConfigureContainer()
    {
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterType<IKindleSyncRequestController>(() => _kindleSyncRequestController.Object);
    }

    [SetUp]
    public void SetUp()
    {
        // This runs before each test, so the container and mock are rebuilt and no registrations
        // or setups carry over between tests.
        _scheduleProvider.Init(isEnabled: true);
        _kindleSyncRequestController = new Mock<IKindleSyncRequestController>();
        _container = new DryIocAdapter();
        ConfigureContainer();
    }

    [Test]
    public void Ctor_WhenGivenContainerIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => new KindleSyncHandler(null));
    }

    [Test]
    public void HandleSync_WhenCalled_PublishesTrueOnSyncInProgressStream()
    {
        // An Option rather than a bool tells "no value arrived" apart from a received false.
        var inProgressOrNone = Option.None<bool>();
        var kindleSyncHandler = new KindleSyncHandler(_container);

        // Skip(1) drops the stream's first value, so what is captured is the value emitted because
        // of HandleSync.
        kindleSyncHandler.SyncInProgressStream
            .Skip(1)
            .Take(1)
            .ObserveOn(_scheduleProvider.Immediate)
            .Subscribe(inProgress => inProgressOrNone = inProgress.Some());

        kindleSyncHandler.HandleSync();

        inProgressOrNone.Match(
            Assert.IsTrue,
            () => Assert.Fail("inProgressOrNone is not set"));
    }

    [Test]
    public void HandleSync_WhenSyncFinishedEventIsReceived_PublishesFalseOnSyncInProgressStream()
    {
        var syncId = Guid.NewGuid();
        var inProgressOrNone = Option.None<bool>();
        var kindleSyncHandler = new KindleSyncHandler(_container);
      
        // Skip(2) passes over the first value and the true from HandleSync, capturing the third
        // value, which the finish event should produce.
        kindleSyncHandler.SyncInProgressStream
            .Skip(2)
            .Take(1)
            .ObserveOn(_scheduleProvider.Immediate)
            .Subscribe(inProgress => inProgressOrNone = inProgress.Some());

        kindleSyncHandler.HandleSync(syncId);
        // The finish event carries the same id given to HandleSync, with
        // KindleSynchronizationError as the error side of the Option.
        KindleSyncEvents.SyncFinished.Publish(Option.Some<Guid, KindleSynchronizationError>(syncId));
        inProgressOrNone.Match(
            Assert.IsFalse,
            () => Assert.Fail("inProgressOrNone is not set"));
    }
}
