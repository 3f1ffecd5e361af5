/*
 * Renders the bookshelf's collection list on Android. The renderer rebuilds its adapter whenever
 * the items source is updated or ShowOnlyEmptyTemplate changes. The adapter mixes three row types:
 * 0 is the no-collections placeholder, 1 is a collection, and 2 is the trash row. ItemCount and
 * GetItemViewType both branch on ShouldShowNoCollectionTemplate, so the two must stay consistent.
 * On each bind, placeholder holders are refreshed before the base adapter's bind runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid;
using Ralmetra.Droid.Renderers.BookshelfCollectionList;
using Ralmetra.Mobile.UI.Extensions;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Theme;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionList
{
    public class BookshelfCollectionListViewRenderer: CollectionListViewRenderer<BookshelfCollectionListAdapter>
    {
        public BookshelfCollectionListViewRenderer(Context context) : base(context)
        {
        }
        
        /// <summary>
        /// A change to the flag alters both the row count and the row types, so a fresh adapter is
        /// built rather than updating the current one.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(BookshelfCollectionListView.ShowOnlyEmptyTemplate):
                    UpdateItemsSource();
                break;    
            }
        }

        /// <summary>
        /// Only an ObservableCollection&lt;ICollectionModel&gt; gets an adapter; any other source,
        /// including null, clears it with None.
        /// </summary>
        protected override void UpdateItemsSource()
        {
            if (Element.ItemsSource is ObservableCollection<ICollectionModel> items)
            {
                SetAdapter(new BookshelfCollectionListAdapter(Element, items).Some());
            }
            else
            {
                SetAdapter(Option.None<BookshelfCollectionListAdapter>());
            }
        }
    }

    public class BookshelfCollectionListAdapter : CollectionAdapterBase<IBookshelfViewModel, FastListView>
    {
        public BookshelfCollectionListAdapter(FastListView element, ObservableCollection<ICollectionModel> items) : base(element, items)
        {
        }

        protected BookshelfCollectionListAdapter(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Example with three items and no flag: positions 0 to 2 give type 1 and position 3 gives
        /// type 2, the trash row. With the template shown, position 0 is the placeholder and every
        /// later position is type 2.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (!ShouldShowNoCollectionTemplate())
            {
                if (position >= Items.Count)
                {
                    return 2;
                }
            
                return 1;
            }

            if (position == 0)
            {
                return 0;
            }

            return 2;
        }
        
        public override int ItemCount => CalculateItemCount();

        /// <summary>
        /// If ShowOnlyEmptyTemplate is set, only one row is counted. That row is typed as the
        /// empty row, even with items present.
        /// </summary>
        private int CalculateItemCount()
        {
            if (Element is BookshelfCollectionListView { ShowOnlyEmptyTemplate: true })
            {
                return 1;
            }
            // With collections present, one row is added after the base count for the trash row.
            if (!ShouldShowNoCollectionTemplate())
            {
                return base.ItemCount + 1;
            }
            // When the collection list is empty, two rows are added: the placeholder at position 0
            // and a trash row after it.
            return base.ItemCount + 2;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view;
            RecyclerView.ViewHolder viewHolder;
            // Each view type maps to its own layout and holder; every holder receives the element
            // so it can reach the bound view model.
            switch (viewType)
            {
                case 0:
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ChooseColectionNoCollection, parent, false);
                    viewHolder = new Bookshelf.CollectionEmptyViewHolder(view, Element);
                    return viewHolder;
                case 1:
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BookshelfCollectionListItem, parent, false);
                    viewHolder = new BookshelfCollectionListViewHolder(view, Element);
                    return viewHolder;
                case 2:
                    view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BookshelfCollectionTrashListItem, parent, false);
                    viewHolder = new BookshelfCollectionTrashListViewHolder(view, Element);
                    return viewHolder;
                default:
                    // Only types 0, 1 and 2 are produced by GetItemViewType, so any other value is
                    // rejected here.
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The placeholder's margins, button visibility and text depend on the view model, so
            // they are refreshed on every bind, not only when the holder is created.
            if (holder is Bookshelf.CollectionEmptyViewHolder viewHolder)
            {
                viewHolder.UpdateLayout();
                viewHolder.UpdateButtonVisibility();
                viewHolder.UpdateText();
            }
            
            base.OnBindViewHolder(holder, position);
        }

        private bool ShouldShowNoCollectionTemplate()
        {
            // True when there are no collections, or when the view forces the empty template while
            // items still exist.
            return Items.Count == 0 || Element is BookshelfCollectionListView { ShowOnlyEmptyTemplate: true };
        }
    }
}
