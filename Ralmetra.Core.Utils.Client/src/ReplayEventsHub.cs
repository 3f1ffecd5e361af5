namespace Ralmetra.Core.Utils.Client;

using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// Hub for events that a subscriber must get even when it subscribes after the publish: each
/// event type keeps its last event and hands it to every new subscriber.
/// </summary>
public static class ReplayEventsHub
{
    private static class ReplayHub<T>
    {
        internal static ReplaySubject<T> Stream { get; } = new ReplaySubject<T>(1);
    }

    public static void PublishReplay<T>(T @event) => ReplayHub<T>.Stream.OnNext(@event);

    public static IObservable<T> EventsStream<T>() => ReplayHub<T>.Stream.AsObservable();
}
