/*
 * Applies a ColoredListView's PullToRefreshIndicatorColor to the Android SwipeRefreshLayout that
 * wraps the native list. It does so when an element is attached and again whenever that bindable
 * property changes. Both paths set the color only when the native control's parent is a
 * SwipeRefreshLayout, and otherwise leave the view alone.
 */
using System;
using Android.Content;
using Ralmetra.Controls;
using Optional;
using Xamarin.Forms.Platform.Android;
using ElementChangedEventArgs = Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Microsoft.Maui.Controls.ListView>;
using Xamarin.Forms.Internals;

namespace Ralmetra.Droid.Renderers
{
    public class ColoredListViewRenderer : ExtendedListViewRenderer
    {
        public ColoredListViewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs e)
        {
            // The base call runs first so that Control exists before its Parent is read.
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The as-cast gives null for a plain ListView, and SomeNotNull then makes
                // MatchSome skip the body.
                var coloredListView = e.NewElement as ColoredListView;

                coloredListView
                    .SomeNotNull()
                    .MatchSome(listView =>
                    {
                        try
                        {
                            if (Control.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout swipeRefreshLayout)
                                swipeRefreshLayout.SetColorSchemeColors(listView.PullToRefreshIndicatorColor.ToAndroid());
                        }
                        catch (Exception)
                        {
                            // REMARK: sometimes we get NullReferenceException in the line above
                        }
                    });
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ColoredListView.PullToRefreshIndicatorColorProperty.PropertyName)
            {
                // A plain ListView has no indicator color to apply, so the handler returns without
                // touching the native view.
                if (!(Element is ColoredListView coloredListView))
                    return;

                // The parent check is repeated here because the list may not be hosted in a
                // SwipeRefreshLayout.
                if (Control.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout swipeRefreshLayout)
                    swipeRefreshLayout.SetColorSchemeColors(coloredListView.PullToRefreshIndicatorColor.ToAndroid());
            }
        }
    }
}
