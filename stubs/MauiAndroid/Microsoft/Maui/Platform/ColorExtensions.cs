// Stand-in for MAUI's net-android Microsoft.Maui.Platform.ColorExtensions: a MAUI colour as an
// Android colour.
using AColor = Android.Graphics.Color;

namespace Microsoft.Maui.Platform
{
	public static class ColorExtensions
	{
		public static AColor ToPlatform(this Microsoft.Maui.Graphics.Color self) =>
			new AColor((int)(255 * self.Red), (int)(255 * self.Green), (int)(255 * self.Blue), (int)(255 * self.Alpha));
	}
}
