// Stand-in for Mono.Android's Android.Text.StaticLayout and Layout (the older app's members): a layout of a part of
// a text, and where each line starts in the text (lines are broken at single spaces and newlines).
namespace Android.Text
{
	public partial class StaticLayout
	{
		public StaticLayout(string source, int bufstart, int bufend, TextPaint paint, int outerwidth, Alignment align, float spacingmult, float spacingadd, bool includepad)
			: this(source.Substring(bufstart, bufend - bufstart), paint, outerwidth, align, spacingmult, spacingadd, includepad)
		{
		}
	}

	public abstract partial class Layout
	{
		/// <summary>The offset in the text of the first character on the line (the text's length past the last line).</summary>
		public int GetLineStart(int line)
		{
			var start = 0;
			for (var i = 0; i < line && i < LineCount; i++)
				start += GetLineText(i).Length + 1;
			return System.Math.Min(start, Text.Length);
		}
	}
}
