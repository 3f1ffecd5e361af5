using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.I18n;

namespace Ralmetra.Mobile.Sync;

public static class ServerConfigExtensions
{
    extension(ServerConfig)
    {
        /// <summary>
        /// Addresses used when the resolver names none for the country: the configured service's
        /// (AppConstants) for sync and site. Already expired, so the resolver is asked again on the
        /// next check.
        /// </summary>
        public static ServerConfig GetFallbackConfig(Country country)
        {
            var address = new Uri(AppConstants.FallbackCatalogueUrl(country)).Authority;
            return new ServerConfig(address, address, DateTimeOffset.Now);
        }
    }
}
