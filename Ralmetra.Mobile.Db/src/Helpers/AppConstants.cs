using System;
using Ralmetra.Mobile.I18n;
using Optional;

namespace Ralmetra.Mobile.Common.Helpers
{
    /// <summary>
    /// Addresses of the mobile app. The book service's address is a setting: the environment
    /// variable RALMETRA_MOBILE_SERVER, else http://localhost:5000/. It stands here, beside the
    /// database that stores the addresses, because it takes Ralmetra.Mobile.I18n's Country, which Ralmetra.Mobile.Common cannot see.
    /// </summary>
    public static class AppConstants
    {
        public const string ServerSetting = "RALMETRA_MOBILE_SERVER";

        /// <summary>
        /// Whether the pages of the app's web views can be inspected from a desktop browser: in
        /// debug builds.
        /// </summary>
#if DEBUG
        public const bool EnableWebViewDebugging = true;
#else
        public const bool EnableWebViewDebugging = false;
#endif

        /// <summary>
        /// Appended to the device id this app activates with, so the server tells it apart from the
        /// raw id the older reader used (which still keys the legacy database, see GetDeviceIdWithoutPostfix).
        /// </summary>
        public const string DeviceActivationCodePostfix = "_ralmetra";

        /// <summary>
        /// Secret the REST clients sign their requests with: the environment variable
        /// RALMETRA_MOBILE_API_KEY, else empty.
        /// </summary>
        public static string AuthApiKey => Environment.GetEnvironmentVariable("RALMETRA_MOBILE_API_KEY") ?? string.Empty;

        /// <summary>
        /// Scheme of the service's web calls (reviews), the one of the server setting.
        /// </summary>
        public static string WebScheme => Server.Scheme;

        private static Uri Server => new Uri(Environment.GetEnvironmentVariable(ServerSetting) ?? "http://localhost:5000/");

        /// <summary>
        /// Catalogue address used until the resolver names one for the country. The configured
        /// service answers for every country, so each country falls back to its address.
        /// </summary>
        public static string FallbackCatalogueUrl(Country country) => Server.GetLeftPart(UriPartial.Authority) + "/";

        /// <summary>Path of the sync service's binary protocol.</summary>
        public const string CoreUrl = "/svc/sync/core.aspx";

        /// <summary>Name the sync service's certificate is checked against when the resolver names none.</summary>
        public static string SyncFallbackAddress => Server.Host;

        /// <summary>Address of the auth REST service (/v2/Resolver...); the clients add the paths, slash included.</summary>
        public static string ResolverClientUrl => Server.GetLeftPart(UriPartial.Authority);

        public static string ResolverUser => "mobile";

        public static string ResolverPassword => Environment.GetEnvironmentVariable("RALMETRA_MOBILE_RESOLVER_PASSWORD") ?? string.Empty;

        /// <summary>Port of the configured service.</summary>
        public static int ServerPort => Server.Port;

        /// <summary>No crash and usage reporting service is configured.</summary>
        public static Optional.Option<string> AppCenterId => Optional.Option.None<string>();
        /// <summary>
        /// The support site's help page for the country: the service's /support/ page under the
        /// country's ISO code, or the general one while no country is chosen.
        /// </summary>
        public static string ToSupportHelpPageAddress(this Country country) =>
            Server.GetLeftPart(UriPartial.Authority) + "/support/" +
            (country == Country.Unknown ? string.Empty : country.ToIsoCode().ToLowerInvariant() + "/");

        /// <summary>
        /// The help page's article on connecting a Kindle through an OTG cable.
        /// </summary>
        public static string ToSupportOtgCableArticleAddress(this Country country) =>
            country.ToSupportHelpPageAddress() + "kindle-otg-cable/";

        /// <summary>
        /// The help page's article on finding a Kindle's serial number.
        /// </summary>
        public static string ToSupportKindleSerialNumberArticleAddress(this Country country) =>
            country.ToSupportHelpPageAddress() + "kindle-serial-number/";

        /// <summary>
        /// The support mailbox for the country, at the configured service's host: support@host, or
        /// support-&lt;iso code&gt;@host once a country is chosen.
        /// </summary>
        public static string ToSupportEmailAddress(this Country country) =>
            "support" + (country == Country.Unknown ? string.Empty : "-" + country.ToIsoCode().ToLowerInvariant()) + "@" + Server.Host;

        /// <summary>
        /// Postfix of a side build's version name (and of its file provider authority): the
        /// environment variable RALMETRA_MOBILE_VERSION_POSTFIX, else none.
        /// </summary>
        public static Option<string> VersionNamePostfix =>
            Environment.GetEnvironmentVariable("RALMETRA_MOBILE_VERSION_POSTFIX").SomeWhen(postfix => !string.IsNullOrWhiteSpace(postfix));

        /// <summary>
        /// The app's id at the story-sharing service: the environment variable
        /// RALMETRA_MOBILE_FACEBOOK_APP_ID, else empty.
        /// </summary>
        public static string FacebookAppId => Environment.GetEnvironmentVariable("RALMETRA_MOBILE_FACEBOOK_APP_ID") ?? string.Empty;
    }
}
