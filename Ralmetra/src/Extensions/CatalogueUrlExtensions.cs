using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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
    /// parameters in place of any of the same name (in any casing); the query and the fragment's
    /// parts come back ordered (CatalogueUrl).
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
            var catalogueUrl = CatalogueUrl.FromUrl(url);
            return catalogueUrl.RawUrl + catalogueUrl.Fragment;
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
            var sameKeys = "^(" + string.Join("|", added.Select(p => Regex.Escape(p.Key))) + ")(=|$)";
            var catalogueUrl = CatalogueUrl.WithRemovedQueryParams(url, sameKeys);
            var query = catalogueUrl.AddParam(string.Join("&", added.Select(p => $"{p.Key}={p.Value}")));
            return catalogueUrl.RawUrl + "?" + query + catalogueUrl.Fragment;
        }
    }
}
