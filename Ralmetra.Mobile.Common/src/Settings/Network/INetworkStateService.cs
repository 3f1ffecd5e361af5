/*
 * Publishes connectivity changes as a stream, allows an explicit state check, and reports current
 * availability.
 */
using System;
using System.Net.Http;

namespace Ralmetra.Mobile.Common.Settings.Network
{
    public interface INetworkStateService
    {
        IObservable<ConnectivityStateChangeNotification> ConnectivityChangesStream
        {
            get;
        }

        void CheckNetworkState();

        bool IsNetworkAvailable
        {
            get;
        }
    }
}
