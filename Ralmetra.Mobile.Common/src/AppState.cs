/*
 * Declares the foreground and background app states, a controller told of each transition, and a
 * service exposing state changes as an observable stream.
 */
using System;

namespace Ralmetra.Mobile.Common
{
    public enum AppState
    {
        Foreground,
        Background
    }

    public interface IAppStateController
    {
        void WillEnterForeground();

        void DidEnterBackground();
    }

    public interface IAppStateService
    {
        IObservable<AppState> AppStateStream
        {
            get;
        }
    }
}
