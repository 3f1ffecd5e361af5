// Stand-in for Xamarin.Forms.Platform.Android's FontExtensions: a Forms (or MAUI, as the app's
// controls give) font as an Android typeface and a size in scaled pixels.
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

		public static Typeface ToTypeface(this Microsoft.Maui.Font self)
		{
			var bold = self.Weight >= Microsoft.Maui.FontWeight.Bold;
			var italic = self.Slant != Microsoft.Maui.FontSlant.Default;
			var style = bold ? (italic ? TypefaceStyle.BoldItalic : TypefaceStyle.Bold) : italic ? TypefaceStyle.Italic : TypefaceStyle.Normal;
			if (string.IsNullOrEmpty(self.Family))
				return style == TypefaceStyle.Normal ? Typeface.Default : Typeface.Create(Typeface.Default, style);
			return Typeface.Create(self.Family, style);
		}

		// A MAUI font without a size (0) has the platform's default size.
		public static float ToScaledPixel(this Microsoft.Maui.Font self) => self.Size > 0 ? (float)self.Size : 14;
	}
}
