// Stand-in for MAUI's net-android Microsoft.Maui.Platform.ContextExtensions: device units and
// pixels at the context's display density, as the Xamarin.Forms stand-in works them out.
using Android.Content;

namespace Microsoft.Maui.Platform
{
	public static class ContextExtensions
	{
		public static float ToPixels(this Context self, double dp) => Xamarin.Forms.Platform.Android.ContextExtensions.ToPixels(self, dp);

		public static double FromPixels(this Context self, double pixels) => Xamarin.Forms.Platform.Android.ContextExtensions.FromPixels(self, pixels);
	}
}
