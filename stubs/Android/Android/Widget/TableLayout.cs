// Stand-in for Mono.Android's Android.Widget.TableLayout: a vertical linear layout of rows (its children).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
		protected TableLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float initWeight) : base(width, height, initWeight) { }
		}
	}
}
