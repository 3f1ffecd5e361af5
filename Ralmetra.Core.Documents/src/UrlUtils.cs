#if ANDROID
using Android.Text;
#endif
using System.Net;

namespace Ralmetra.Core.Documents
{
	public static class UrlUtils
	{
		public static string encodeUrl (string s)
		{
			// Form encoding is used, so spaces become '+', not "%20".
			return WebUtility.UrlEncode (s);
		}

		public static string decodeUrl (string s)
		{
			return WebUtility.UrlDecode (s);
		}

#if ANDROID
		/// <summary>
		/// Wraps plain text in a spannable so Html.ToHtml escapes it. The output may include
		/// paragraph markup.
		/// </summary>
		public static string encodeHtml (string s)
		{
			SpannableStringBuilder spannableRes = new SpannableStringBuilder ();
			spannableRes.Append (s);
			return Android.Text.Html.ToHtml (spannableRes).ToString ();
		}

		public static string decodeHtml (string s)
		{
			return Android.Text.Html.FromHtml (s) .ToString ();
		}
#endif
	}
}
