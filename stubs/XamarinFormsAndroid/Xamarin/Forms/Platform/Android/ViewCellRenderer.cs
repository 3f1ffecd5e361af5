// Stand-in for Xamarin.Forms.Platform.Android's ViewCellRenderer: a view cell's view, shown by the
// renderer of the cell's content.
using Android.Content;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public class ViewCellRenderer : CellRenderer
	{
		protected override AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
		{
			if (item is ViewCell viewCell && viewCell.View != null)
			{
				var renderer = Platform.GetRenderer(viewCell.View) ?? Platform.CreateRendererWithContext(viewCell.View, context);
				Platform.SetRenderer(viewCell.View, renderer);
				return renderer.View;
			}

			return base.GetCellCore(item, convertView, parent, context);
		}
	}
}
