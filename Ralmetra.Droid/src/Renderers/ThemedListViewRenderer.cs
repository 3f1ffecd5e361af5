/*
 * Creates list views through a context wrapped in the FixAppCompatListView style, so the native
 * list inflates with that theme; SwappableListViewRenderer inherits this unchanged.
 */
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.View;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
	public class ThemedListViewRenderer : ListViewRenderer
	{
		public ThemedListViewRenderer(Context context) : base(context)
		{
		}

		protected override ListView CreateNativeControl()
		{
			var themeContext = new ContextThemeWrapper(Context, Resource.Style.FixAppCompatListView);
			return new ListView(themeContext);
		}
	}

	public class SwappableListViewRenderer : ThemedListViewRenderer
	{
		public SwappableListViewRenderer(Context context) : base(context)
		{
		}
	}
}
