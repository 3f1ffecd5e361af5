// Stand-in for Xamarin.Forms.Platform.Android's ColorExtensions: a Forms (or MAUI, as the app's
// theme colours are) colour as an Android colour.
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Color self)
		{
			if (self == Color.Default)
				return new AColor(0, 0, 0, 255);
			return new AColor((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
		}

		public static AColor ToAndroid(this Microsoft.Maui.Graphics.Color self)
		{
			if (self == null)
				return new AColor(0, 0, 0, 255);
			return new AColor((int)(255 * self.Red), (int)(255 * self.Green), (int)(255 * self.Blue), (int)(255 * self.Alpha));
		}
	}
}
