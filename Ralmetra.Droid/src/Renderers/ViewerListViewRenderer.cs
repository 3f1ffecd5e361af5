/*
 * Two list renderers that add nothing to ThemedListViewRenderer, so both create their list views
 * with its themed context.
 */
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.View;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
	public class ViewerListViewRenderer : ThemedListViewRenderer
	{
		public ViewerListViewRenderer(Context context) : base(context)
		{
		}
	}

	public class SwappableViewerListViewRenderer : ThemedListViewRenderer
	{
		public SwappableViewerListViewRenderer(Context context) : base(context)
		{
		}
	}
}
