/*
 * Renders the bookshelf collection grid by giving its recycler a new
 * BookshelfCollectionGridAdapter each time the items source is refreshed.
 */
using System.ComponentModel;
using Android.Content;
using Ralmetra.Controls;
using Ralmetra.Shelf;
using Optional;
using Optional.Unsafe;
using System.Collections.ObjectModel;
using Ralmetra.Shelf.Collection;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionGrid
{
    public class BookshelfCollectionGridViewRenderer : FastGridViewRenderer<BookshelfCollectionGridAdapter>
    {
        public BookshelfCollectionGridViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The adapter's row count and row types depend on ShowOnlyEmptyTemplate, so a change
            // rebuilds the adapter instead of only notifying it.
            if (e.PropertyName == nameof(FastListView.ShowOnlyEmptyTemplate))
            {
                UpdateItemsSource();
            }
        }

        protected override AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout CreateNativeControl()
        {
            var swipeRefreshLayout = base.CreateNativeControl();

            // The footer flag is set on the recycler once, when the native control is created.
            RecyclerView.HasFooter = true;
            
            return swipeRefreshLayout;
        }

        protected override void UpdateItemsSource()
        {
            // Only an ObservableCollection of ICollectionModel gets an adapter; any other source,
            // null included, clears it with None before the base update runs.
            if (Element.ItemsSource is ObservableCollection<ICollectionModel> collection)
            {
                SetAdapter(new BookshelfCollectionGridAdapter(Element, collection).Some());
            }
            else
            {
                SetAdapter(Option.None<BookshelfCollectionGridAdapter>());
            }

            base.UpdateItemsSource();
        }
    }
}
