/*
 * Streams of AppState changes and of Unit signals for app initialization.
 */
using System;
using System.Reactive;

namespace Ralmetra
{
    public interface IAppStateNotificationService
    {
        IObservable<AppState> StateStream { get; }

        IObservable<Unit> AppInitializedStream { get; }
    }
}
