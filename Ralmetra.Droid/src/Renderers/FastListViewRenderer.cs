/*
 * Hosts a FastListView as a ScrollRecyclerView inside a SwipeRefreshLayout inflated from a layout
 * resource. When a new element arrives, every property is pushed to the native views; after that,
 * each property change updates only the matching part. Subclasses supply UpdateItemsSource and
 * hand their adapter to SetAdapter, which keeps it so Dispose can release it together with the
 * recycler view. A pull gesture runs the element's RefreshCommand, or stops the spinner when there
 * is none.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Renderer for <see cref="FastListView"/> that uses a <see cref="SwipeRefreshLayout"/>.
    /// </summary>
    public abstract class FastListViewRenderer<TListView, TAdapter> : ViewRenderer<TListView, SwipeRefreshLayout>
        where TListView : FastListView
        where TAdapter : RecyclerView.Adapter
    {
        private SwipeRefreshLayout _swipeRefreshLayout;
        /// <summary>
        /// Holds the current adapter so Dispose can release it; it is None before SetAdapter is
        /// first called.
        /// </summary>
        private Option<TAdapter> _adapter;

        /// <summary>
        /// Updates the <see cref="ScrollRecyclerView"/>'s adapter.
        /// </summary>
        protected abstract void UpdateItemsSource();

        /// <summary>
        /// The native control.
        /// </summary>
        protected ScrollRecyclerView RecyclerView { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Android context.</param>
        protected FastListViewRenderer(Context context)
            : base(context)
        {
        }

        /// <inheritdoc cref="CreateNativeControl"/>
        protected override SwipeRefreshLayout CreateNativeControl()
        {
            // The layout is inflated without a parent and must contain a ScrollRecyclerView with
            // the id recyclerView. Setting OverScrollMode to Never turns off the overscroll edge
            // effect.
            _swipeRefreshLayout = (SwipeRefreshLayout) Inflate(Context, Resource.Layout.FastListViewRenderer, null);
            RecyclerView = _swipeRefreshLayout.FindViewById<ScrollRecyclerView>(Resource.Id.recyclerView);
            RecyclerView.OverScrollMode = OverScrollMode.Never;
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            return _swipeRefreshLayout;
        }

        /// <summary>
        /// Handles ListView element changed.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TListView> e)
        {
            base.OnElementChanged(e);

            // A null NewElement means the renderer is being detached, so there is nothing to sync.
            if (e.NewElement == null)
            {
                return;
            }

            // The native views are created only once; when the renderer gets a new element, it
            // keeps and reuses them.
            if (Control == null)
            {
                SwipeRefreshLayout nativeControl = CreateNativeControl();
                SetNativeControl(nativeControl);
            }

            // This is a full sync for the new element. In this class, UpdateTheme calls
            // UpdateItemsSource again, so the items source is applied twice here.
            UpdateIsRefreshing();
            UpdateIsPullToRefreshEnabled();
            UpdatePullToRefreshIndicatorColor();
            UpdatePadding();
            UpdateItemsSource();
            UpdateTheme();
        }

        /// <inheritdoc cref="OnElementPropertyChanged"/>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only one branch runs per change. "Theme" is matched by its literal name rather than
            // by a bindable-property constant.
            if (e.PropertyName == FastListView.IsRefreshingProperty.PropertyName)
            {
                UpdateIsRefreshing();
            }
            else if (e.PropertyName == FastListView.IsPullToRefreshEnabledProperty.PropertyName)
            {
                UpdateIsPullToRefreshEnabled();
            }
            else if (e.PropertyName == FastListView.PullToRefreshIndicatorColorProperty.PropertyName)
            {
                UpdatePullToRefreshIndicatorColor();
            }
            else if (e.PropertyName == FastListView.PaddingProperty.PropertyName)
            {
                UpdatePadding();
            }
            else if (e.PropertyName == FastListView.ItemsSourceProperty.PropertyName)
            {
                UpdateItemsSource();
            }
            else if (e.PropertyName == "Theme")
            {
                UpdateTheme();
            }
        }

        /// <summary>
        /// Updates the refreshing state of the <see cref="ScrollRecyclerView"/>.
        /// </summary>
        protected virtual void UpdateIsRefreshing()
        {
            _swipeRefreshLayout.Refreshing = Element.IsRefreshing;
        }

        /// <summary>
        /// Updates whether pull-to-refresh is enabled.
        /// </summary>
        protected virtual void UpdateIsPullToRefreshEnabled()
        {
            _swipeRefreshLayout.Enabled = Element.IsPullToRefreshEnabled;
        }

        /// <summary>
        /// Updates the color of the pull-to-refresh's cycle
        /// </summary>
        protected virtual void UpdatePullToRefreshIndicatorColor()
        {
            _swipeRefreshLayout.SetColorSchemeColors(Element.PullToRefreshIndicatorColor.ToAndroid());
        }

        /// <summary>
        /// Updates the padding.
        /// </summary>
        protected virtual void UpdatePadding()
        {
            // Padding is applied to the recycler view, not to the refresh layout that wraps it.
            RecyclerView.SetPaddingDp(Element.Padding.ToFormsThickness());
        }

        protected virtual void UpdateTheme()
        {
            // Sets the spinner's background color, then calls UpdateItemsSource again so the
            // subclass's adapter update runs after every theme change.
            _swipeRefreshLayout.SetProgressBackgroundColorSchemeColor(Element.Theme.SwipeToRefreshBackgroundColor
                .ToAndroid());
            UpdateItemsSource();
        }

        /// <summary>
        /// Sets the adapter.
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        protected void SetAdapter(Option<TAdapter> adapter)
        {
            _adapter = adapter;
            // For None, ValueOrDefault gives null, which removes the adapter from the
            // RecyclerView.
            RecyclerView.SetAdapter(adapter.ValueOrDefault());
        }

        private void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            // With a command present, IsRefreshing is set to true first, so the element's state
            // matches the spinner that the gesture already showed.
            if (Element.RefreshCommand != null)
            {
                Element.IsRefreshing = true;
                Element.RefreshCommand.Execute(null);

                return;
            }

            // With no command to run, the spinner is turned off at once, since nothing else would
            // stop it.
            _swipeRefreshLayout.Refreshing = false;
        }

        /// <summary>
        /// Disposes all resources used by the instance
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SomeNotNull covers a renderer whose native control was never created, where
                // RecyclerView is still null.
                Option<ScrollRecyclerView> recyclerViewOption = RecyclerView.SomeNotNull();
                recyclerViewOption.MatchSome(rv => 
                    rv.Dispose());
                _adapter.Dispose();
                _adapter = Option.None<TAdapter>();
            }

            base.Dispose(disposing);
        }
    }
}
