// Stand-in for Xamarin.Forms.Platform.Android's FontExtensions: a Forms font as an Android
// typeface and a size in scaled pixels.
using Android.Graphics;

namespace Xamarin.Forms.Platform.Android
{
	public static class FontExtensions
	{
		public static Typeface ToTypeface(this Font self)
		{
			var style = TypefaceStyle.Normal;
			if ((self.FontAttributes & FontAttributes.Bold) != 0)
				style = (self.FontAttributes & FontAttributes.Italic) != 0 ? TypefaceStyle.BoldItalic : TypefaceStyle.Bold;
			else if ((self.FontAttributes & FontAttributes.Italic) != 0)
				style = TypefaceStyle.Italic;

			if (string.IsNullOrEmpty(self.FontFamily))
				return style == TypefaceStyle.Normal ? Typeface.Default : Typeface.Create(Typeface.Default, style);
			return Typeface.Create(self.FontFamily, style);
		}

		public static float ToScaledPixel(this Font self)
		{
			if (self.IsDefault)
				return 14;
			if (self.UseNamedSize)
				return (float)Device.GetNamedSize(self.NamedSize, typeof(Label), false);
			return (float)self.FontSize;
		}
	}
}
