using Ralmetra.Mobile.Common;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class ResolverResponseExtensions
{
    public static ServerConfig ToServerConfig(this Api.Auth.Model.Models.ResolverResponse resolverResponse)
    {
        if (resolverResponse is null)
        {
            throw new ArgumentNullException(nameof(resolverResponse));
        }

        // Passes the time-to-live span as is, not an absolute expiry date as the pending path
        // does.
        return new ServerConfig(
            resolverResponse.SyncHost, 
            resolverResponse.MobileCatalogueHost, 
            resolverResponse.BaseAddress, 
            resolverResponse.TimeToLive);
    }
}
