/*
 * Converts between the resolver's answer and the pending server settings kept in resolver
 * properties. StoreAsPending turns a relative time-to-live into an absolute expiry, and
 * CreateServerConfigFromPending later rebuilds a ServerConfig from those pending values.
 */
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Extensions;
using Optional;
using System;

namespace Ralmetra.Kindle.Sync.Extensions
{
    public static class ResolverPropertiesExtensions
    {
        public static Option<ServerConfig> CreateServerConfigFromPending(this IResolverProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // The Merge combines the three pending options; the ServerConfig is built only through
            // Map on its result.
            var tuple = properties.PendingSyncHost.Merge(properties.PendingBaseAddress, properties.PendingExpirationDate);

            return tuple.Map(p => new ServerConfig(p.Item1, p.Item2, p.Item3));
        }

        public static void StoreAsPending(this IResolverProperties properties, ResolverResponse resolverResponse)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (resolverResponse == null)
            {
                throw new ArgumentNullException(nameof(resolverResponse));
            }

            // Example: a TimeToLive of one hour stored at 10:00 local time gives an expiry of
            // 11:00 with the local offset.
            var expDate = DateTimeOffset.Now.Add(resolverResponse.TimeToLive);
            // UpdatePending takes the base address before the sync host, which is the reverse of
            // ServerConfig's constructor order, so keep each call's order as written.
            properties.UpdatePending(resolverResponse.BaseAddress, resolverResponse.SyncHost, expDate);
        }
    }
}
