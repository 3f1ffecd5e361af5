using System.Reactive;
using System.Reactive.Linq;
using Optional;
using Ralmetra.Events;
using Ralmetra.Events.MainView;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Tests.Parts.App;

public class SyncResolverTests
{
    [Test]
    public void TheResolverIsAskedAgainWhenTheAppResumes_OnlyOnceTheMainViewWasReached()
    {
        var resolver = new Mock<IResolverSynchronizer>();
        resolver.Setup(r => r.SyncResultStream).Returns(Observable.Never<Option<Unit, ResolverSyncError>>());
        var container = new DryIocAdapter();
        container.RegisterConstant(resolver.Object);
        using var handler = new SyncResolverHandler(container);

        AppEvents.AppResumed.Publish();
        resolver.Verify(r => r.Sync(), Times.Never);
        MainViewEvents.NavigatedToMainView.Publish();
        AppEvents.AppResumed.Publish();

        resolver.Verify(r => r.Sync(), Times.Exactly(2));
    }
}
