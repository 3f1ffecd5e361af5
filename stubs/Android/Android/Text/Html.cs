// Stand-in for Mono.Android's Android.Text.Html: reads HTML into text (tags give line breaks where
// Android's do, entities are decoded; styles are not kept).
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
	public partial class Html : Java.Lang.Object
	{
		static readonly Regex LineBreak = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex BlockEnd = new Regex(@"</(p|div|h[1-6]|li|blockquote)\s*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex Tag = new Regex(@"<[^>]*>", RegexOptions.Compiled);
		static readonly Regex Space = new Regex(@"[ \t\r\n]+", RegexOptions.Compiled);

		public static ISpanned FromHtml(string source, FromHtmlOptions flags)
		{
			var text = Space.Replace(source ?? string.Empty, " ");
			var separator = (flags & FromHtmlOptions.ModeCompact) == FromHtmlOptions.ModeCompact ? "\n" : "\n\n";
			text = LineBreak.Replace(text, "\n");
			text = BlockEnd.Replace(text, separator);
			text = Tag.Replace(text, string.Empty);
			text = WebUtility.HtmlDecode(text).TrimEnd('\n');
			return new SpannedString(text);
		}

		public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);
	}
}
