// Stand-in for Mono.Android's Android.Views.DisplayCutout: the notch's safe insets and its areas.
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Views
{
	public sealed partial class DisplayCutout : Java.Lang.Object
	{
		public DisplayCutout(int safeInsetLeft, int safeInsetTop, int safeInsetRight, int safeInsetBottom)
		{
			SafeInsetLeft = safeInsetLeft;
			SafeInsetTop = safeInsetTop;
			SafeInsetRight = safeInsetRight;
			SafeInsetBottom = safeInsetBottom;
		}

		public int SafeInsetLeft { get; }
		public int SafeInsetTop { get; }
		public int SafeInsetRight { get; }
		public int SafeInsetBottom { get; }

		/// <summary>The areas the cutout takes from the screen.</summary>
		public IList<Rect> BoundingRects { get; } = new List<Rect>();
	}
}
