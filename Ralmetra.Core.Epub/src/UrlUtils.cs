/*
 * Thin wrappers over Uri escaping and HttpUtility HTML encoding, plus a query-string parser that
 * URL-decodes keys and values into a dictionary.
 */
using System.Collections.Generic;
using System.Web;

namespace Ralmetra.Core.Epub
{
    public static class UrlUtils
    {
        public static string EncodeUrl(string s)
        {
            return System.Uri.EscapeDataString(s);
        }

        public static string DecodeUrl(string s)
        {
            return System.Uri.UnescapeDataString(s);
        }

        public static string EncodeHtml(string s)
        {
            return HttpUtility.HtmlEncode(s);
        }

        public static string DecodeHtml(string s)
        {
            return HttpUtility.HtmlDecode(s);
        }

        public static IDictionary<string, string> ParseQuery(string s)
        {
            return ParseQuery(s, '&', '=');
        }

        /// <summary>
        /// Leading '/' and '?' are trimmed and the rest is split on argSep. A piece with more than
        /// one keyValueSep is skipped, as is an empty key. A key without a value maps to an empty
        /// string, and a repeated key keeps its last value. Example: "?a=1&amp;b&amp;c=x%20y" gives
        /// a="1", b="" and c="x y".
        /// </summary>
        public static IDictionary<string, string> ParseQuery(string s, char argSep, char keyValueSep)
        {
            var result = new Dictionary<string, string>();

            // if string is null ...
            if (s == null)
            {
                return result;
            }
            s = s.TrimStart('/', '?');

            if (string.IsNullOrEmpty(s))
            {
                return result;
            }

            foreach (var arg in s.Split(argSep))
            {
                // Look for the equals (or whatever)
                var idx = arg.Split(keyValueSep);
                if ((idx.Length <= 2) && (idx.Length > 0))
                {
                    if (!string.IsNullOrEmpty(idx[0]))
                    {
                        var value = idx.Length > 1 ? DecodeUrl(idx[1]) : string.Empty;
                        var name = DecodeUrl(idx[0]);
                        result[name] = value;
                    }
                }
            }

            return result;
        }
    }
}
