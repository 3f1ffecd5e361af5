// Stand-in for MAUI's net-android Microsoft.Maui.Platform.ContextExtensions: device units and
// pixels at the context's display density.
using Android.Content;

namespace Microsoft.Maui.Platform
{
	public static class ContextExtensions
	{
		public static float ToPixels(this Context self, double dp) => (float)(dp * Density(self));

		public static double FromPixels(this Context self, double pixels) => pixels / Density(self);

		static double Density(Context context)
		{
			var density = context?.Resources?.DisplayMetrics?.Density ?? 1f;
			return density > 0 ? density : 1;
		}
	}
}
