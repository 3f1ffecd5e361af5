/*
 * Scroll view renderer whose native view is built from a context wrapped in the ScrollBarStyle
 * theme, so its scroll bars take that style.
 */
using Android.Content;
using AndroidX.AppCompat.View;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
  public class CustomScrollViewRenderer : ScrollViewRenderer
	{
	  public CustomScrollViewRenderer(Context context)
		  : base(new ContextThemeWrapper(context, Resource.Style.ScrollBarStyle))
	  {
	  }
	}
}
