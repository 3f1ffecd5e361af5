// Stand-in for Xamarin.Forms.Platform.Android.AppCompat's ViewRenderer<TView, TControl>: the same
// renderer base as Xamarin.Forms.Platform.Android's.
using Android.Content;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
	public abstract class ViewRenderer<TView, TControl> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TControl>
		where TView : class
		where TControl : AView
	{
		protected ViewRenderer(Context context) : base(context)
		{
		}

		// The obsolete form (before contexts were passed): the activity Forms was started with.
		[System.Obsolete("Use ViewRenderer(Context)")]
		protected ViewRenderer() : base(Forms.Context)
		{
		}
	}
}
