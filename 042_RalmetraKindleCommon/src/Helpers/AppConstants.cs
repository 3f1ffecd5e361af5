using System;
using Optional;

namespace Ralmetra.Kindle.Common.Helpers
{
    /// <summary>
    /// Addresses and switches of the desktop program. The book service's address is a setting:
    /// the environment variable RALMETRA_KINDLE_SERVER (Main sets it from --server), else
    /// http://localhost:5000/.
    /// </summary>
    public static class AppConstants
    {
        public const string ServerSetting = "RALMETRA_KINDLE_SERVER";

        private static Uri Server => new Uri(Environment.GetEnvironmentVariable(ServerSetting) ?? "http://localhost:5000/");

        /// <summary>Web address of the service (links, banners, covers).</summary>
        public static string BaseUrl => Server.GetLeftPart(UriPartial.Authority) + "/";

        /// <summary>Address of the sync service's binary protocol.</summary>
        public static string SyncServerUrl => new Uri(Server, "svc/sync/core.aspx").ToString();

        /// <summary>Name the sync service's certificate is checked against.</summary>
        public static string ServerBaseAddress => Server.Host;

        /// <summary>Address of the auth REST service (/v2/Resolver, /v2/User, /v2/Auth).</summary>
        public static string ResolverClientUrl => BaseUrl;

        public static string ResolverUser => "kindle";

        public static string ResolverPassword => Environment.GetEnvironmentVariable("RALMETRA_KINDLE_RESOLVER_PASSWORD") ?? string.Empty;

        public const string AnonymousLogin = "anonymous";

        /// <summary>No crash reporting service is configured.</summary>
        public static Option<string> AppCenterId => Option.None<string>();

        public static bool EnableDebugLog => Environment.GetEnvironmentVariable("RALMETRA_KINDLE_DEBUG_LOG") == "1";

        public const string LogFile = "ralmetra-kindle.log";
    }
}
