/*
 * Renders list views as native ListViews whose context is wrapped in the ListView_Search theme, so
 * that style applies to the list.
 */
using Android.Content;
using Android.Runtime;
using AndroidX.AppCompat.View;
using Xamarin.Forms.Platform.Android;
using AListView = Android.Widget.ListView;

namespace Ralmetra.Droid.Renderers
{
    public class SearchListViewRenderer : ListViewRenderer
    {
        protected override AListView CreateNativeControl()
        {
            return new AListView(new ContextThemeWrapper(Context, Resource.Style.ListView_Search));
        }
    }
}
