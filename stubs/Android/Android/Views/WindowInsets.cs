// Stand-in for Mono.Android's Android.Views.WindowInsets: the system bars' insets the window hands
// its views (the host says which).
using Android.Graphics;

namespace Android.Views
{
	public sealed partial class WindowInsets : Java.Lang.Object
	{
		public WindowInsets(int left, int top, int right, int bottom)
			: this(left, top, right, bottom, left, top, right, bottom) { }

		public WindowInsets(int left, int top, int right, int bottom, int stableLeft, int stableTop, int stableRight, int stableBottom)
		{
			SystemWindowInsetLeft = left;
			SystemWindowInsetTop = top;
			SystemWindowInsetRight = right;
			SystemWindowInsetBottom = bottom;
			StableInsetLeft = stableLeft;
			StableInsetTop = stableTop;
			StableInsetRight = stableRight;
			StableInsetBottom = stableBottom;
		}

		public int SystemWindowInsetLeft { get; }
		public int SystemWindowInsetTop { get; }
		public int SystemWindowInsetRight { get; }
		public int SystemWindowInsetBottom { get; }
		public int StableInsetLeft { get; }
		public int StableInsetTop { get; }
		public int StableInsetRight { get; }
		public int StableInsetBottom { get; }

		/// <summary>A display without a cutout has none.</summary>
		public DisplayCutout DisplayCutout { get; set; }

		/// <summary>The navigation bar takes the bottom inset, the status bar the top one.</summary>
		public Insets GetInsets(int typeMask)
		{
			int top = 0, bottom = 0, left = 0, right = 0;
			if ((typeMask & Type.StatusBars()) != 0)
				top = SystemWindowInsetTop;
			if ((typeMask & (Type.NavigationBars() | Type.SystemGestures())) != 0)
			{
				left = SystemWindowInsetLeft;
				right = SystemWindowInsetRight;
				bottom = SystemWindowInsetBottom;
			}
			return Insets.Of(left, top, right, bottom);
		}

		/// <summary>The insets of those bars even while they are hidden (no bar hides here).</summary>
		public Insets GetInsetsIgnoringVisibility(int typeMask) => GetInsets(typeMask);

		public static partial class Type
		{
			public static int StatusBars() => 1;
			public static int NavigationBars() => 2;
			public static int SystemGestures() => 16;
			public static int SystemBars() => StatusBars() | NavigationBars();
		}
	}
}
