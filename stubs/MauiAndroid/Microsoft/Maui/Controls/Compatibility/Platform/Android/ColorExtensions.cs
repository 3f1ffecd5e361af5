// Stand-in for MAUI Compatibility's ColorExtensions (net-android): a MAUI colour as an Android colour.
using Microsoft.Maui.Platform;
using AColor = Android.Graphics.Color;

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public static class ColorExtensions
	{
		public static AColor ToAndroid(this Microsoft.Maui.Graphics.Color self) => self.ToPlatform();
	}
}
