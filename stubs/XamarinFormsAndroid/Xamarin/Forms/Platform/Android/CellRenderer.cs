// Stand-in for Xamarin.Forms.Platform.Android's CellRenderer: makes the Android view of one list
// cell.
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public class CellRenderer : IRegisterable
	{
		public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context) =>
			GetCellCore(item, convertView, parent, context);

		protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) =>
			convertView ?? new global::Android.Widget.LinearLayout(context);
	}
}
