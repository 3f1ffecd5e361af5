/*
 * Base renderer for horizontal lists backed by a RecyclerView inflated from a layout resource,
 * with overscroll effects turned off. On element change it creates the native control if missing,
 * then applies padding and the items source. Later Padding and ItemsSource changes re-run the
 * matching update. Subclasses supply UpdateItemsSource.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms.Platform.Android;
using Exception = System.Exception;

namespace Ralmetra.Droid.Renderers
{
    public abstract class FastHorizontalListViewRenderer<THorizontalListView> : ViewRenderer<THorizontalListView, RecyclerView> where THorizontalListView : FastHorizontalListView
    {
        public FastHorizontalListViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Set in CreateNativeControl; UpdatePadding and subclass code read it, so they need the
        /// native control to exist first.
        /// </summary>
        protected RecyclerView RecyclerView { get; private set; }

        protected override RecyclerView CreateNativeControl()
        {
            RecyclerView = (RecyclerView)View.Inflate(Context, Resource.Layout.layout_horizontal_listview, null);
            RecyclerView.OverScrollMode = OverScrollMode.Never;

            return RecyclerView;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<THorizontalListView> e)
        {
            base.OnElementChanged(e);

            // When there is no new element, control creation and the updates are skipped.
            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var nativeControl = CreateNativeControl();
                SetNativeControl(nativeControl);
            }

            UpdatePadding();
            UpdateItemsSource();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == FastHorizontalListView.PaddingProperty.PropertyName)
            {
                UpdatePadding();
            }
            else if (e.PropertyName == FastHorizontalListView.ItemsSourceProperty.PropertyName)
            {
                UpdateItemsSource();
            }
        }

        protected virtual void UpdatePadding()
        {
            // Copies the element's padding into a Forms Thickness, applied in dp through the
            // SetPaddingDp extension.
            RecyclerView.SetPaddingDp(new Xamarin.Forms.Thickness(Element.Padding.Left, Element.Padding.Top, Element.Padding.Right, Element.Padding.Bottom));
        }
        
        protected abstract void UpdateItemsSource();
    }
}
