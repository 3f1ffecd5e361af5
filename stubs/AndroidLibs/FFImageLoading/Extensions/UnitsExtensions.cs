// Stand-in for FFImageLoading's FFImageLoading.Extensions unit helpers: density-independent pixels to
// pixels by the display density.
using System;

namespace FFImageLoading.Extensions
{
	public static class UnitsExtensions
	{
		public static int DpToPixels(this int dp)
			=> (int)Math.Round(dp * global::Android.App.Application.Context.Resources.DisplayMetrics.Density);
	}
}
