/*
 * Decides whether a download may use the current network. The synchronous check returns a state
 * for a local id. The ask call returns an observable of the resulting state; native defaults to
 * false.
 */
namespace Ralmetra.Handlers
{
    public enum NetworkPermissionState
    {
        Allowed,
        NoNetwork,
        RestrictedToWifi,
    }

    public interface INetworkDownloadPermissionHandler
    {
        NetworkPermissionState CheckNetworkPermission(Guid localId);
        IObservable<NetworkPermissionState> AskForPermissionToDownloadOnCurrentNetwork(Guid localId, string title, bool native = false);
    }
}
