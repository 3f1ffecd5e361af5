// Stand-in for Xamarin.AndroidX.SwipeRefreshLayout's SwipeRefreshLayout: a frame whose pull-down asks
// for a refresh (Pull here, as there is no touch); keeps whether it is refreshing and its colours.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public partial class SwipeRefreshLayout : Android.Views.ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool Refreshing { get; set; }

		public int[] ColorSchemeColors { get; private set; } = new int[0];

		public int ProgressBackgroundColor { get; private set; }

		public event EventHandler Refresh;

		public void SetColorSchemeColors(params int[] colors) => ColorSchemeColors = colors;

		public void SetProgressBackgroundColorSchemeColor(int color) => ProgressBackgroundColor = color;

		/// <summary>The user's pull-down: an enabled layout starts refreshing and tells its handlers.</summary>
		public void Pull()
		{
			if (!Enabled || Refreshing)
			{
				return;
			}

			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}
