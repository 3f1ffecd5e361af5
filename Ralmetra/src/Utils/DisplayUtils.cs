/*
 * Converts scale-independent and density-independent units to pixels, using given or system
 * display metrics.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;


namespace Ralmetra.Utils
{
	public static class DisplayUtils
	{
		public static float Sp2Px(Resources resources, float sp)
		{
			float scale = resources.DisplayMetrics.ScaledDensity;
			// For example, 14 sp at a scaled density of 1.5 gives 21 px.
			return sp * scale;
		}

		public static float Dp2Px(Resources resources, float dps)
		{
			// The result is cut to a whole pixel count before it is returned as a float.
			return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dps, resources.DisplayMetrics);
		}

		public static int Dp2Px(int dp)
		{
			// Uses the system metrics, not an app context; 16 dp at density 2.0 gives 32 px.
			return (int)(dp * Resources.System.DisplayMetrics.Density);
		}
	}
}
