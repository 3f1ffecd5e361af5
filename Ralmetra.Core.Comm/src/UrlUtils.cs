/*
 * Thin wrappers over HttpUtility for URL and HTML encoding, plus a parser that turns a query
 * string into a dictionary of URL-decoded keys and values.
 */
using System.Web;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm
{
  public static class UrlUtils
  {
    public static string encodeUrl(string s)
    {
      return HttpUtility.UrlEncode(s);
    }

    public static string decodeUrl(string s)
    {
      return HttpUtility.UrlDecode(s);
    }

    public static string encodeHtml(string s)
    {
      return HttpUtility.HtmlEncode(s);
    }

    public static string decodeHtml(string s)
    {
      return HttpUtility.HtmlDecode(s);
    }

    public static IDictionary<string, string> ParseQuery(string s)
    {
      return ParseQuery(s, '&', '=');
    }

    public static IDictionary<string, string> ParseQuery(string s, char argSep, char keyValueSep)
    {
      var q = new Dictionary<string, string>();

      if (s == null) return q;
      // Strips every leading '/' and '?', so "/?a=1" and "a=1" parse alike.
      s = s.TrimStart('/', '?');
      if (string.IsNullOrEmpty(s)) return q;

      foreach (string arg in s.Split(argSep))
      {
        string[] keyValue = arg.Split(keyValueSep);
        // "a=1&b&c=x%20y&=z&d=1=2" yields a = "1", b = "" and c = "x y". "=z" has an empty key and
        // "d=1=2" has two separators, so both are skipped.
        if (keyValue.Length > 2 || keyValue.Length == 0 || string.IsNullOrEmpty(keyValue[0])) continue;

        string value = (keyValue.Length > 1) ? decodeUrl(keyValue[1]) : string.Empty;
        string key = decodeUrl(keyValue[0]);

        // A repeated key keeps the last value seen.
        q[key] = value;
      }
      return q;
    }
  }
}
