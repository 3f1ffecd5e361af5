/*
 * Lays a fast list out as a grid whose column count follows the element's width and minimum item
 * width, with an optional separator decoration. The native control is built first, which creates
 * the decoration and the first layout manager. Size, item source and MinItemWidth changes rebuild
 * the layout manager, while theme and ShowSeparator changes refresh the decoration. Methods that
 * touch _itemDecoration rely on CreateNativeControl having run first.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;

namespace Ralmetra.Droid.Renderers
{
    public abstract class FastGridViewRenderer<TAdapter> : FastListViewRenderer<FastGridView, TAdapter>
        where TAdapter : RecyclerView.Adapter
    {
        private const float SeparatorHeightForDecoration = 6f;
        private SeparatorDecoration _itemDecoration;

        protected FastGridViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout CreateNativeControl()
        {
            var nativeView = base.CreateNativeControl();

            // Removing the item animator disables change animations when items update.
            RecyclerView.SetItemAnimator(null);
            RecyclerView.SetPaddingDp(Element.Padding.ToFormsThickness());
            RecyclerView.HorizontalScrollBarEnabled = false;
            RecyclerView.VerticalScrollBarEnabled = true;

            _itemDecoration = new SeparatorDecoration(Context, SeparatorHeightForDecoration, Element.Padding.ToFormsThickness(), Element.Theme.GridSeparatorColor.ToFormsColor());

            if (Element.ShowSeparator)
            {
                RecyclerView.AddItemDecoration(_itemDecoration);
            }
            
            UpdateLayoutManager();

            return nativeView;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<FastGridView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateSeparator();
            }
        }

        /// <summary>
        /// Overrides the items-source update so it only rebuilds the grid layout manager for the
        /// current adapter.
        /// </summary>
        protected override void UpdateItemsSource()
        {
            UpdateLayoutManager();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == FastGridView.MinItemWidthProperty.PropertyName)
            {
                UpdateLayoutManager();
            }
            else if (e.PropertyName == nameof(Element.ShowSeparator))
            {
                UpdateSeparator();
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            UpdateLayoutManager();
        }

        protected override void UpdateTheme()
        {
            base.UpdateTheme();

            _itemDecoration.UpdateTheme(Element.Theme.GridSeparatorColor.ToFormsColor());

            UpdateSeparator();
        }

        protected void UpdateLayoutManager()
        {
            // Column count is width divided by minimum item width, rounded down and at least 1;
            // e.g. width 700 and MinItemWidth 200 give 3, while width 150 gives 0, which becomes
            // 1.
            var numberOfColumns = (int)Math.Max(1, Math.Floor(Element.Width / Element.MinItemWidth));
            
            _itemDecoration.UpdateNumberOfColumns(numberOfColumns);
            
            var adapter = RecyclerView.GetAdapter();

            // Without an adapter the layout manager is left as it is; only the decoration learns
            // the new column count.
            if (adapter != null)
            {
                // Items whose view type is non-zero take the whole row; all others take one column
                // each.
                var spanSizeLookup = new FastGridViewSpanSizeLookup(adapter, numberOfColumns);
                var layoutManager = new GridLayoutManager(Context, numberOfColumns);
                layoutManager.SetSpanSizeLookup(spanSizeLookup);
                RecyclerView.SetLayoutManager(layoutManager);
            }
        }
        
        private void UpdateSeparator()
        {
            // Existing decorations are cleared before the separator is re-added, so toggling
            // ShowSeparator does not stack copies of it.
            RecyclerView.RemoveItemDecorations();
            
            if(!Element.ShowSeparator)
            {
                return;
            }

            RecyclerView.AddItemDecoration(_itemDecoration);
        }
    }
}
