/*
 * Exposes the network state from MAUI's static Connectivity class to the sync code, including a
 * stream of changes mapped to NetworkConnectionInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Kindle.Sync;
using Microsoft.Maui.Networking;

namespace Ralmetra.Mobile.Sync;

public class Connectivity : IConnectivity, IKindleConnectivity
{
    public Connectivity()
    {
        // Each subscription attaches a handler to the static ConnectivityChanged event and
        // detaches it on dispose; the sender is dropped.
        ConnectivityChangedStream = Observable.FromEvent<EventHandler<ConnectivityChangedEventArgs>, ConnectivityChangedEventArgs>(
                h => (_, e) => h(e),
                h => Microsoft.Maui.Networking.Connectivity.ConnectivityChanged += h,
                h => Microsoft.Maui.Networking.Connectivity.ConnectivityChanged -= h)
            .Select(args => new NetworkConnectionInfo(args.NetworkAccess, args.ConnectionProfiles));
    }

    /// <summary>
    /// Only full internet access counts; any other NetworkAccess value, such as local or
    /// constrained access, gives false.
    /// </summary>
    public bool IsConnected => Microsoft.Maui.Networking.Connectivity.NetworkAccess == NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionTypes => Microsoft.Maui.Networking.Connectivity.ConnectionProfiles;

    public IObservable<NetworkConnectionInfo> ConnectivityChangedStream { get; }

    public bool IsGsmConnection()
    {
        // This and IsWifiConnection can both be true when several profiles are active.
        return Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Any(cp => cp == ConnectionProfile.Cellular);
    }

    public bool IsWifiConnection()
    {
        return Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Any(cp => cp == ConnectionProfile.WiFi);
    }
}
