using System.Globalization;
using Android.Content;
using Android.Text;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// Text the older app's views show: HTML strings (from code or resources) as styled text, and prices with their
	/// currency on the side the catalogue says.
	/// </summary>
	public static class FormatHelper
	{
		public static ISpanned GetFormattedHtml(string html)
		{
			return Html.FromHtml(html ?? string.Empty);
		}

		/// <summary>
		/// An HTML format string filled with its arguments (a text with none is taken as it is), as styled text.
		/// </summary>
		public static ISpanned GetFormattedHtml(this string htmlFormat, params object[] args)
		{
			return GetFormattedHtml(args.Length == 0 ? htmlFormat : string.Format(htmlFormat ?? string.Empty, args));
		}

		public static ISpanned GetFormattedHtmlFromResource(Context context, int resId)
		{
			return GetFormattedHtml(context.GetString(resId));
		}

		/// <summary>
		/// The price with two decimals in the current culture, the currency before or after it, and a space between
		/// them when withSpace is set; e.g. 4.99, "zł", false, true gives "4,99 zł" in Polish.
		/// </summary>
		public static string GetFormattedPrice(double price, string currency, bool currencyBeforePrice, bool withSpace)
		{
			var amount = price.ToString("0.00", CultureInfo.CurrentCulture);
			var separator = withSpace ? " " : string.Empty;
			return currencyBeforePrice ? currency + separator + amount : amount + separator + currency;
		}
	}
}
