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

        // The time to live counts from now, as the pending path stores it.
        return new ServerConfig(
            resolverResponse.SyncHost, 
            resolverResponse.BaseAddress, 
            DateTimeOffset.Now.Add(resolverResponse.TimeToLive));
    }
}
