// Stand-in for Mono.Android's list views (the older app's constructors): AdapterView, AbsListView and ListView made
// with a default style resource.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public abstract partial class AdapterView
	{
		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
	}

	public abstract partial class AbsListView
	{
		protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
	}

	public partial class ListView
	{
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
	}
}
