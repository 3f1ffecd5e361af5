/*
 * Gives every view cell the rounded ripple background after the base renderer builds or reuses its
 * view, replacing any background the view had.
 */
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers
{
	public class TouchableViewCellRenderer : ViewCellRenderer
	{
		 protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, global::Android.Content.Context context)
		 {
			  var view = base.GetCellCore(item, convertView, parent, context);
			  
			  view.SetBackgroundResource(Resource.Drawable.rounded_ripple_default);

			  return view;
		 }
	}
}
