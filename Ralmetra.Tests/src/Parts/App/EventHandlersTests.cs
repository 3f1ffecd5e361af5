using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Tests.Parts.App;

public class EventHandlersTests
{
    private sealed class Recorder : EventsHubHandler<EventHandlersTests>
    {
        public readonly List<EventHandlersTests> Seen = new();

        public Recorder() : base(SchedulerKind.Immediate)
        {
        }

        protected override void Handle(EventHandlersTests @event) => Seen.Add(@event);
    }

    [Test]
    public void Init_StartsTheRegisteredHandlersOnTheirHubEvents()
    {
        ContainerIniter.Setup();
        ContainerIniter.RegisterCommonDependencies();
        IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Common.IPlatformInfo>());
        // The sync error handler follows the sync manager from the first sync request, which an earlier test's throttled one may be.
        IoCContainer.Instance.RegisterConstant(Mock.Of<Ralmetra.Mobile.Sync.ISyncManager>(m => m.SyncResultStream == System.Reactive.Linq.Observable.Never<Optional.Option<Guid, Ralmetra.Mobile.Sync.Errors.SynchronizationError>>()));
        var recorder = new Lazy<Recorder>();
        IoCContainer.Instance.RegisterType<IHandleEvent>(() => recorder.Value, nameof(Recorder));

        EventHandlers.Init();
        this.Publish();

        CollectionAssert.AreEqual(new[] { this }, recorder.Value.Seen);
        foreach (var handler in IoCContainer.Instance.ResolveAll<IHandleEvent>().OfType<IDisposable>()) handler.Dispose();
    }
}
