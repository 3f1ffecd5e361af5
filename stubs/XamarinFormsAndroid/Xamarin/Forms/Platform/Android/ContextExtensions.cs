// Stand-in for Xamarin.Forms.Platform.Android's ContextExtensions: device units to pixels at the
// context's display density.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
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
