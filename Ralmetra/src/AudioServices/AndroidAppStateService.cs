/*
 * Implements the Android app-state service and controller without tracking any state. The stream
 * completes at once with no values, and the foreground and background calls have empty bodies.
 */
using System;
using Ralmetra.Mobile.Common;
using System.Reactive.Linq;

namespace Ralmetra.AudioServices
{
    using AppState = Ralmetra.Mobile.Common.AppState;

    public class AndroidAppStateService : IAppStateService, IAppStateController
    {
        public IObservable<AppState> AppStateStream
        {
            get
            {
                return Observable.Empty<AppState>();
            }
        }

        public void WillEnterForeground()
        {
        }

        public void DidEnterBackground()
        {
        }
    }
}
