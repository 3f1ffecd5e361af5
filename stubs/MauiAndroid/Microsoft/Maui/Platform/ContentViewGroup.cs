// Stand-in for MAUI's net-android ContentViewGroup: the view group of a content view; its children
// fill it.
using Android.Content;
using Android.Views;

namespace Microsoft.Maui.Platform
{
	public class ContentViewGroup : ViewGroup
	{
		public ContentViewGroup(Context context) : base(context)
		{
		}

		public ContentViewGroup(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public ContentViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public ContentViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ContentViewGroup(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		public ICrossPlatformLayout CrossPlatformLayout { get; set; }

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (var i = 0; i < ChildCount; i++)
				GetChildAt(i).Layout(0, 0, r - l, b - t);
		}
	}
}
