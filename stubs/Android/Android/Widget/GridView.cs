// Stand-in for Mono.Android's Android.Widget.GridView: a list of its adapter's items in rows of NumColumns (the
// items are its children; nothing is measured into rows here).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class GridView : AbsListView
	{
		public const int AutoFit = -1;

		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public GridView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected GridView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int NumColumns { get; private set; } = AutoFit;

		public void SetNumColumns(int numColumns) => NumColumns = numColumns;

		public int ColumnWidth { get; private set; }

		public void SetColumnWidth(int columnWidth) => ColumnWidth = columnWidth;
	}
}
