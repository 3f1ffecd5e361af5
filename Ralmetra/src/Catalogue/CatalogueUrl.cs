/*
 * Splits a URL string into the part before the query, a query string and a fragment, and sorts the
 * '&'-separated parameters of both so that URLs differing only in parameter order give the same
 * pieces. Both factories run the same split, and WithRemovedQueryParams also drops query
 * parameters that match a regex. AddParam builds a new sorted query string from the stored one
 * without changing the instance.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralmetra.Catalogue
{
    public class CatalogueUrl
    {
        private const char FragmentDelimiter = '#';
        private const char Delimiter = '?';
        private const string ParamDelimiter = "&";
        private const char EqualDelimiter = '=';

        public static CatalogueUrl FromUrl(string url)
        {
            return new CatalogueUrl(url);
        }

        public static CatalogueUrl WithRemovedQueryParams(string url, string param)
        {
            return new CatalogueUrl(url, param);
        }

        private CatalogueUrl(string url)
        {
            if (url == null) throw new ArgumentNullException("url");

            // The fragment is cut off first at the last '#', so a '?' inside the fragment is not
            // taken as the start of the query. For example, "p?z=1&a=2#y&x" gives RawUrl "p",
            // QueryString "a=2&z=1" with no '?', and Fragment "#x&y".
            var urlWithoutFragment = UrlBeforeLastMark(url, FragmentDelimiter);
            RawUrl = UrlBeforeLastMark(urlWithoutFragment, Delimiter);
            QueryString = GetQueryString(urlWithoutFragment);
            Fragment = GetFragment(url);
        }

        private CatalogueUrl(string url, string removedQueryParamPattern)
        {
            if (url == null) throw new ArgumentNullException("url");
            if (removedQueryParamPattern == null) throw new ArgumentNullException("removedQueryParamPattern");

            var urlWithoutFragment = UrlBeforeLastMark(url, FragmentDelimiter);
            RawUrl = UrlBeforeLastMark(urlWithoutFragment, Delimiter);
            QueryString = RemoveParam(GetQueryString(urlWithoutFragment), removedQueryParamPattern);
            Fragment = GetFragment(url);
        }

        public string RawUrl { get; }
        public string QueryString { get; }
        public string Fragment { get; }

        private static string GetFragment(string url)
        {
            var start = url.LastIndexOf(FragmentDelimiter);
            // The fragment keeps its leading '#' and is sorted like the query. It is empty when
            // the URL has no '#'.
            return start >= 0 ? FragmentDelimiter + SortParams(url.Substring(start + 1)) : string.Empty;
        }

        private static string GetQueryString(string url)
        {
            var start = url.LastIndexOf(Delimiter);
            return start >= 0 ? SortParams(url.Substring(start + 1)) : string.Empty;
        }

        private static string UrlBeforeLastMark(string url, char mark)
        {
            var lastDelim = url.LastIndexOf(mark);
            return lastDelim >= 0 ? url.Substring(0, lastDelim) : url;
        }

        /// <summary>
        /// Empty pieces from "&amp;&amp;" or a trailing '&amp;' are dropped. Whole "name=value"
        /// strings are ordered with the default string comparer.
        /// </summary>
        private static string SortParams(string input)
        {
            return string.Join(ParamDelimiter, input.Split(new[] { ParamDelimiter[0] }, StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s));
        }

        /// <summary>
        /// Each parameter, with leading whitespace trimmed, is tested against the pattern
        /// case-insensitively. Matches are dropped and the rest are sorted. The pattern is not
        /// anchored, so "id" also removes "userid=3".
        /// </summary>
        private static string RemoveParam(string queryString, string pattern)
        {
            return string.Join(ParamDelimiter,
                queryString.Split(new[] { ParamDelimiter[0] }, StringSplitOptions.RemoveEmptyEntries).ToList().
                    Where(p => !Regex.IsMatch(p.TrimStart(), pattern, RegexOptions.IgnoreCase)).OrderBy(s => s));
        }

        public string AddParam(string queryToAdd)
        {
            if (queryToAdd == null) throw new ArgumentNullException("queryToAdd");
            // Empty input returns the current query unchanged.
            if (string.IsNullOrEmpty(queryToAdd)) return QueryString;
            if (!ValidateQueryString(queryToAdd))
                throw new FormatException("Query " + queryToAdd + " is in wrong format");

            // The instance keeps its own QueryString. For example, adding "b=1" to "c=2" returns
            // "b=1&c=2".
            return SortParams(string.IsNullOrEmpty(QueryString) ? queryToAdd : QueryString + ParamDelimiter + queryToAdd);
        }

        /// <summary>
        /// A parameter fails only when it has an '=' with nothing before it, such as "=5". Entries
        /// without '=', such as "flag", pass.
        /// </summary>
        private static bool ValidateQueryString(string input)
        {
            var results = input.Split(new[] { ParamDelimiter[0] }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var query in results)
            {
                var equalMarkIndex = query.IndexOf(EqualDelimiter);
                if (equalMarkIndex >= 0 && string.IsNullOrEmpty(query.Substring(0, equalMarkIndex)))
                    return false;
            }

            return true;
        }
    }
}
