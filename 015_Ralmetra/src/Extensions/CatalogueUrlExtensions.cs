using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Optional;
using Ralmetra.Catalogue;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Extensions
{
    /// <summary>
    /// The parameters the catalogue pages read from an address: appMode (the page runs inside the
    /// app), theme, and the catalogue parameters os, sim and v (protocol version). Each adds its
    /// parameters in place of any of the same name (in any casing); the query comes back ordered
    /// by key and the fragment's parts ordered too.
    /// </summary>
    public static class CatalogueUrlExtensions
    {
        public const int CatalogueProtocolVersion = 4;

        private const string AppModeKey = "appMode";
        private const string ThemeKey = "theme";
        private const string OsKey = "os";
        private const string SimKey = "sim";
        private const string VersionKey = "v";

        public static string WithAppendedAppMode(this string url) =>
            url.WithQueryParameters(new[] { (AppModeKey, "true") });

        /// <summary>
        /// The theme the catalogue should show, from the user's theme setting.
        /// </summary>
        public static string WithTheme(this string url)
        {
            var theme = IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAccountSettings settings) => settings.Theme);
            return url.WithQueryParameters(new[] { (ThemeKey, theme.ToCatalogueTheme().ToString().ToLowerInvariant()) });
        }

        /// <summary>
        /// The platform's version (os), the SIM's operator when there is one (sim) and the protocol
        /// version (v, from 1).
        /// </summary>
        public static string WithAppendedCatalogueParams(this string url, int protocolVersion = CatalogueProtocolVersion)
        {
            if (protocolVersion < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(protocolVersion));
            }

            var parameters = new List<(string, string)>
            {
                (OsKey, WebUtility.UrlEncode(IoCContainer.Instance.Resolve<IPlatformInfo>().PlatformVersion)),
                (VersionKey, protocolVersion.ToString())
            };
            IoCContainer.Instance.Resolve<ITelephonyManager>().GetNormalizedSimOperator()
                .MatchSome(sim => parameters.Add((SimKey, sim)));
            return url.WithQueryParameters(parameters);
        }

        /// <summary>
        /// The address without its query (the fragment stays).
        /// </summary>
        public static string WithoutQueryString(this string url)
        {
            var (path, _, fragment) = Split(url);
            return Join(path, Enumerable.Empty<(string, string)>(), fragment);
        }

        /// <summary>
        /// The user's theme as the catalogue names it; System follows the theme the app shows.
        /// </summary>
        public static CatalogueTheme ToCatalogueTheme(this UITheme theme) =>
            theme switch
            {
                UITheme.Light => CatalogueTheme.Light,
                UITheme.Dark => CatalogueTheme.Dark,
                _ => Theme.AppTheme.Current.IsLight ? CatalogueTheme.Light : CatalogueTheme.Dark,
            };

        private static string WithQueryParameters(this string url, IEnumerable<(string Key, string Value)> parameters)
        {
            var added = parameters.ToList();
            var (path, query, fragment) = Split(url);
            var kept = query.Where(p => !added.Any(a => string.Equals(a.Key, p.Key, StringComparison.OrdinalIgnoreCase)));
            return Join(path, kept.Concat(added), fragment);
        }

        private static (string Path, List<(string Key, string Value)> Query, string[] Fragment) Split(string url)
        {
            var fragmentStart = url.IndexOf('#');
            var fragment = fragmentStart < 0
                ? Array.Empty<string>()
                : url.Substring(fragmentStart + 1).Split('&', StringSplitOptions.RemoveEmptyEntries);
            var rest = fragmentStart < 0 ? url : url.Substring(0, fragmentStart);
            var queryStart = rest.IndexOf('?');
            var query = queryStart < 0
                ? new List<(string, string)>()
                : rest.Substring(queryStart + 1).Split('&', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split('=', 2))
                    .Select(p => (p[0], p.Length > 1 ? p[1] : null))
                    .ToList();
            return (queryStart < 0 ? rest : rest.Substring(0, queryStart), query, fragment);
        }

        private static string Join(string path, IEnumerable<(string Key, string Value)> query, string[] fragment)
        {
            var queryText = string.Join("&", query.OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Value == null ? p.Key : $"{p.Key}={p.Value}"));
            var fragmentText = string.Join("&", fragment.OrderBy(p => p, StringComparer.Ordinal));
            return path + (queryText.Length > 0 ? "?" + queryText : string.Empty) +
                   (fragmentText.Length > 0 ? "#" + fragmentText : string.Empty);
        }
    }
}
