// Stand-in for Mono.Android's Android.Graphics.Paint (the older app's members): the bounds of a run of text, its
// measured width from the left and the font's ascent to descent.
namespace Android.Graphics
{
	public partial class Paint
	{
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			var width = MeasureText(text.Substring(start, end - start));
			bounds.Set(0, (int)System.Math.Floor(Ascent()), (int)System.Math.Ceiling(width), (int)System.Math.Ceiling(Descent()));
		}
	}
}
