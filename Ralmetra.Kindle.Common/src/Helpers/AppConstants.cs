using System;
using Optional;

namespace Ralmetra.Kindle.Common.Helpers
{
    /// <summary>
    /// Addresses and switches of the desktop program. The book service's address is a setting:
    /// the environment variable RALMETRA_KINDLE_SERVER, else http://localhost:5000/; its scheme
    /// says whether the sync and catalogue connections use TLS.
    /// </summary>
    public static class AppConstants
    {
        public const string ServerSetting = "RALMETRA_KINDLE_SERVER";

        private static Uri Server => new Uri(Environment.GetEnvironmentVariable(ServerSetting) ?? "http://localhost:5000/");

        /// <summary>Web address of the service (links, banners, covers).</summary>
        public static string BaseUrl => Server.GetLeftPart(UriPartial.Authority) + "/";

        /// <summary>Host of the sync service's binary protocol (with its port when not the scheme's default), as the resolver's SyncHost names it.</summary>
        public static string SyncServerUrl => Server.Authority;

        /// <summary>Whether the sync and catalogue connections use TLS (an https server setting).</summary>
        public static bool UseSsl => Server.Scheme == Uri.UriSchemeHttps;

        /// <summary>Name the sync service's certificate is checked against.</summary>
        public static string ServerBaseAddress => Server.Host;

        /// <summary>Address of the auth REST service (/v2/Resolver, /v2/User, /v2/Auth); the clients add the paths, slash included.</summary>
        public static string ResolverClientUrl => Server.GetLeftPart(UriPartial.Authority);

        public static string ResolverUser => "kindle";

        public static string ResolverPassword => Environment.GetEnvironmentVariable("RALMETRA_KINDLE_RESOLVER_PASSWORD") ?? string.Empty;

        public const string AnonymousLogin = "anonymous";

        /// <summary>No crash reporting service is configured.</summary>
        public static Option<string> AppCenterId => Option.None<string>();

        public static bool EnableDebugLog => Environment.GetEnvironmentVariable("RALMETRA_KINDLE_DEBUG_LOG") == "1";

        public const string LogFile = "ralmetra-kindle.log";
    }
}
