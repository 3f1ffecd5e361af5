// Stand-in for Mono.Android's Android.Text.TextUtils (the older app's members): a text shortened with an ellipsis to
// fit a width, as measured by the paint.
namespace Android.Text
{
	public partial class TextUtils
	{
		const string Ellipsis = "\u2026";

		/// <summary>The text itself when it fits; otherwise as much of it as fits with the ellipsis at the given end.</summary>
		public static string Ellipsize(string text, TextPaint p, float avail, TruncateAt where)
		{
			text ??= string.Empty;
			if (p.MeasureText(text) <= avail)
				return text;
			for (var keep = text.Length - 1; keep > 0; keep--)
			{
				var candidate = where == TruncateAt.Start
					? Ellipsis + text.Substring(text.Length - keep)
					: where == TruncateAt.Middle
						? text.Substring(0, (keep + 1) / 2) + Ellipsis + text.Substring(text.Length - keep / 2)
						: text.Substring(0, keep) + Ellipsis;
				if (p.MeasureText(candidate) <= avail)
					return candidate;
			}
			return string.Empty;
		}
	}
}
