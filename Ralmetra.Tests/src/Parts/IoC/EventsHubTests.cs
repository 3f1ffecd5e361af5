using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Tests.Parts.IoC;

[TestFixture]
public class EventsHubTests
{
    private sealed class Published { }

    private sealed class Replayed
    {
        public Replayed(int n) => N = n;

        public int N { get; }
    }

    [Test]
    public void Publish_ReachesSubscriber()
    {
        var received = new List<Published>();
        var published = new Published();
        using (EventsHub.EventsStream<Published>().Subscribe(received.Add))
        {
            published.Publish();
        }

        CollectionAssert.AreEqual(new[] { published }, received);
    }

    [Test]
    public void PublishReplay_HandsLastEventToLateSubscriber()
    {
        ReplayEventsHub.PublishReplay(new Replayed(1));
        ReplayEventsHub.PublishReplay(new Replayed(2));

        var received = ReplayEventsHub.EventsStream<Replayed>().Take(1).Wait();

        Assert.AreEqual(2, received.N);
    }

    [Test]
    public void SingletonFactory_MakesOneInstanceOnFirstRequest()
    {
        var made = 0;
        var get = SingletonFactory.FactoryMethod(() => new Replayed(++made));

        Assert.AreSame(get(), SingletonFactory.Instance<Replayed>());
        Assert.AreEqual(1, made);
    }
}
