/*
 * Scroll view renderer for page content that turns off over-scroll and builds its views under the
 * app theme.
 */
using Android.Content;
using AndroidX.AppCompat.View;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers;

/// <summary>
/// ScrollView dla wszystkich page story
/// </summary>
public class PageContentScrollViewRenderer : ScrollViewRenderer
{
    /// <summary>
    /// Wrapping the context applies the Theme_App attributes to the views that the base class
    /// creates.
    /// </summary>
    public PageContentScrollViewRenderer(Context context) : base(
        new ContextThemeWrapper(context, Resource.Style.Theme_App))
    {

    }

  protected override void OnElementChanged(VisualElementChangedEventArgs e)
  {
      base.OnElementChanged(e);
      OverScrollMode = global::Android.Views.OverScrollMode.Never;
  }
}
