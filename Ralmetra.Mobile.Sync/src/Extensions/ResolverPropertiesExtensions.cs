/*
 * Moves resolver results through the pending values of IResolverProperties. A response is stored
 * as pending with an absolute expiry, and a ServerConfig is rebuilt from those values.
 */
using Ralmetra.Mobile.Common;
using Optional;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class ResolverPropertiesExtensions
{
    public static Option<ServerConfig> CreateServerConfigFromPending(this Common.Properties.IResolverProperties properties)
    {
        if (properties is null)
        {
            throw new ArgumentNullException(nameof(properties));
        }

        var option = Core.Utils.Client.Extensions.OptionExtensions.Merge(
            properties.PendingSyncHost,
            properties.PendingMobileCatalogueHost,
            properties.PendingBaseAddress,
            properties.PendingExpirationDate);

        // Item1, Item3 and Item4 follow the Merge argument order: sync host, base address and
        // expiration date. The mobile catalogue host is not used.
        return option.Map(
            p => new ServerConfig(
                p.Item1,
                p.Item3,
                p.Item4));
    }

    public static void StoreAsPending(this Common.Properties.IResolverProperties properties,
                                      Ralmetra.Api.Auth.Model.Models.ResolverResponse resolverResponse)
    {
        if (properties is null)
        {
            throw new ArgumentNullException(nameof(properties));
        }

        if (resolverResponse is null)
        {
            throw new ArgumentNullException(nameof(resolverResponse));
        }

        // The expiry is now plus the time to live, so a one-hour TTL stored at 12:00 expires at
        // 13:00. UpdatePending takes the hosts in a different order than Merge reads them.
        var expirationDate = DateTimeOffset.Now.Add(resolverResponse.TimeToLive);
        properties.UpdatePending(
            resolverResponse.BaseAddress,
            resolverResponse.MobileCatalogueHost,
            resolverResponse.SyncHost,
            expirationDate);
    }
}
