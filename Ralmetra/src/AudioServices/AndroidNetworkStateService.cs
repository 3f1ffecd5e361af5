/*
 * Tracks whether the device is connected and whether the connection is Wi‑Fi, and publishes each
 * state as a ConnectivityStateChangeNotification on a stream that replays its latest value. The
 * constructor seeds that stream from a NetworkInfo snapshot. After that, OnConnectivityStateChange
 * pushes every broadcast state it receives, while CheckNetworkState queries the system and pushes
 * only when the result differs from the last value. An internal subscription keeps
 * IsNetworkAvailable in step with whichever path pushed last.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Net;
using Daltevan.DownloadManager.Android;
using Ralmetra.Mobile.Common.Settings.Network;
using Application = Android.App.Application;

namespace Ralmetra.AudioServices
{
    public class AndroidNetworkStateService : INetworkStateService, INetworkStateController
    {
        readonly ISubject<ConnectivityStateChangeNotification> _subject;

        public AndroidNetworkStateService(NetworkInfo activeNetworkInfo)
        {

            var initialState = new ConnectivityStateBroadcastReceiver.ConnectivityStateChangedEventArgs(activeNetworkInfo);
            // BehaviorSubject holds the latest notification and replays it to each new subscriber;
            // CheckNetworkState's Take(1) relies on this to read the current value at once.
            _subject = new BehaviorSubject<ConnectivityStateChangeNotification>(new ConnectivityStateChangeNotification(initialState.IsConnected, initialState.IsWifi));

            // This subscription is made after the subject exists, so IsNetworkAvailable is set
            // from the seeded value immediately and again on every later push.
            _subject.Subscribe(state => IsNetworkAvailable = state.IsConnected);
        }

        public IObservable<ConnectivityStateChangeNotification> ConnectivityChangesStream
        {
            get
            {
                // AsObservable hides OnNext, so consumers can only listen and cannot inject
                // states.
                return _subject.AsObservable();
            }
        }

        public void CheckNetworkState()
        {
            var manager = ConnectivityManager.FromContext(Application.Context);
            var activeNetworkInfo = manager.ActiveNetworkInfo;

            var actualNetworkState =
                new ConnectivityStateBroadcastReceiver.ConnectivityStateChangedEventArgs(activeNetworkInfo);

            _subject.Take(1).Subscribe(
                lastNetworkState =>
                    {
                        // Example: the last value is {connected, Wi‑Fi} and the current one is
                        // {connected, mobile}; IsWifi differs, so a new notification is pushed. An
                        // identical state pushes nothing.
                        if (lastNetworkState.IsConnected != actualNetworkState.IsConnected ||
                            lastNetworkState.IsWifi != actualNetworkState.IsWifi)
                        {
                            _subject.OnNext(new ConnectivityStateChangeNotification(actualNetworkState.IsConnected, actualNetworkState.IsWifi));
                        }
                    });
        }

        public bool IsNetworkAvailable { get; protected set; }

        public void OnConnectivityStateChange(ConnectivityStateBroadcastReceiver.ConnectivityStateChangedEventArgs state)
        {
            _subject.OnNext(new ConnectivityStateChangeNotification(state.IsConnected, state.IsWifi));
        }
    }
}
