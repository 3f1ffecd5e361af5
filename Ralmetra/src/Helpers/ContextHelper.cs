using Android.Content;
using Android.Util;

namespace Ralmetra.Helpers
{
	/// <summary>
	/// Sizes in the context's screen units (the product page's page-count labels).
	/// </summary>
	public static class ContextHelper
	{
		public static float DpToPixels(Context context, float dp)
		{
			return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
		}
	}
}
