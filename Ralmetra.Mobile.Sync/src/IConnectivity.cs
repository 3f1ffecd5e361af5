/*
 * Network state over MAUI connection profiles: current connectivity, connection types, a change
 * stream, and GSM or Wi-Fi checks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Networking;

namespace Ralmetra.Mobile.Sync;

public interface IConnectivity
{
    bool IsConnected { get; }

    IEnumerable<ConnectionProfile> ConnectionTypes { get; }

    IObservable<NetworkConnectionInfo> ConnectivityChangedStream { get; }

    bool IsGsmConnection();

    bool IsWifiConnection();
}
