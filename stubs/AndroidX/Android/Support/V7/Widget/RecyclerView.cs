// Stand-in for the Support Library's Android.Support.V7.Widget.RecyclerView: AndroidX's RecyclerView under its
// older name (its nested Adapter, ViewHolder and LayoutManager come with it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Support.V7.Widget
{
	public class RecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
	{
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
