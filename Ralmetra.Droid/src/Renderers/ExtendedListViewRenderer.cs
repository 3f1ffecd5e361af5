/*
 * Attaches a scroll listener to the native list so the shared ExtendedListView learns when
 * scrolling starts and stops.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Ralmetra.Controls;
using Java.Lang;

namespace Ralmetra.Droid.Renderers
{
    public class ExtendedListViewRenderer : Xamarin.Forms.Platform.Android.ListViewRenderer
    {
        public ExtendedListViewRenderer(Context context) : base(context)
        {
        }

        protected override ListView CreateNativeControl()
        {
            var listView = base.CreateNativeControl();

            // The element is passed with an as-cast, so an element that is not an ExtendedListView
            // gives the listener a null target.
            listView.SetOnScrollListener(new CustomScrollListener(Element as ExtendedListView));

            return listView;
        }

        private class CustomScrollListener : Object, AbsListView.IOnScrollListener
        {
            private readonly ExtendedListView _listView;

            public CustomScrollListener(ExtendedListView listView)
            {
                _listView = listView;
            }

            public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
            }

            public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
            {
                // Idle raises the stop event and every other state raises start, so a gesture that
                // turns from touch scrolling into a fling raises start twice before a single stop.
                if (scrollState == ScrollState.Idle)
                {
                    _listView.RaiseOnScrollStop();
                }
                else
                {
                    _listView.RaiseOnScrollStart();
                }
            }
        }
    }
}
