using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using ListView = global::Android.Widget.ListView;

namespace Ralmetra.Controls
{
	/// <summary>
	/// The catalogue's list, whose rows each hold NumColumns covers (the android:numColumns attribute of its
	/// layout; one when not set); its adapter groups the items into rows of that many.
	/// </summary>
	public class CatalogueListView : ListView
	{
		public CatalogueListView(Context context) : base(context) { }

		public CatalogueListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context, attrs);
		}

		public CatalogueListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Initialize(context, attrs);
		}

		protected CatalogueListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int NumColumns { get; set; } = 1;

		private void Initialize(Context context, IAttributeSet attrs)
		{
			var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CatalogueListView);
			NumColumns = Math.Max(1, attrArray.GetInt(Resource.Styleable.CatalogueListView_numColumns, 1));
			attrArray.Recycle();
		}
	}
}
