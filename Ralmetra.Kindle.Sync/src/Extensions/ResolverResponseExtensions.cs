/*
 * Builds a ServerConfig directly from a resolver answer, without storing anything as pending.
 */
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Kindle.Common;

using System;

namespace Ralmetra.Kindle.Sync.Extensions
{
    public static class ResolverResponseExtensions
    {
        public static ServerConfig ToServerConfig(this ResolverResponse resolverResponse)
        {
            if (resolverResponse == null)
            {
                throw new ArgumentNullException(nameof(resolverResponse));
            }

            // The third argument is the relative TimeToLive here, whereas the pending path passes
            // an absolute expiry date.
            return new ServerConfig(
                resolverResponse.SyncHost,
                resolverResponse.BaseAddress,
                resolverResponse.TimeToLive);
        }
    }
}
