namespace Ralmetra.Core.Utils.Client;

using System;

/// <summary>
/// Event handling hub of the app: the same streams as the Kindle client's EventsHub, so an event
/// published through either reaches the subscribers of both.
/// </summary>
public static class EventsHub
{
    public static void Publish<T>(this T @event) => Ralmetra.Kindle.Utils.Client.EventsHub.Publish(@event);

    public static IObservable<T> EventsStream<T>() => Ralmetra.Kindle.Utils.Client.EventsHub.EventsStream<T>();
}
