using Android.Graphics;
using Color = global::Android.Graphics.Color;
using Paint = global::Android.Graphics.Paint;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// Paints the older app's custom views draw their texts with.
	/// </summary>
	public static class PaintHelper
	{
		/// <summary>
		/// An anti-aliased paint in the app's font of that name (TypefaceManager's), at that size in pixels, colour
		/// and alignment; the caller disposes it.
		/// </summary>
		public static Paint PrepareForText(string fontName, int textSize, Color color, Paint.Align align)
		{
			var paint = new Paint(PaintFlags.AntiAlias)
			{
				Color = color,
				TextSize = textSize,
				TextAlign = align,
			};
			paint.SetTypeface(TypefaceManager.Get(fontName));
			return paint;
		}
	}
}
