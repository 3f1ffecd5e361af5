/*
 * Supplies the bookshelf collection grid with three row kinds: type 0 is the empty template, type
 * 1 is a collection and type 2 is the trash row. ItemCount and GetItemViewType have to agree. In
 * only-empty mode there is a single type 0 row. With collections, one extra position after them is
 * the trash row. With no collections, two extra positions give the empty template at 0 and the
 * trash row after it.
 */
using System;
using Ralmetra.Shelf;
using Android.Runtime;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.Bookshelf;
using System.Collections.ObjectModel;
using Ralmetra.Extensions;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Shelf.Collection;

namespace Ralmetra.Droid.Renderers.BookshelfCollectionGrid
{
    public class BookshelfCollectionGridAdapter : CollectionAdapterBase<IBookshelfViewModel, FastGridView>
    {
        public BookshelfCollectionGridAdapter(FastGridView element, ObservableCollection<ICollectionModel> items)
            : base(element, items)
        {
        }

        protected BookshelfCollectionGridAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Example, assuming base.ItemCount equals Items.Count: 3 collections give positions 0 to 2
        /// as type 1 and position 3 as type 2, and no collections give position 0 as type 0 and
        /// position 1 as type 2.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            // Only-empty mode is read from the element, so it applies only when the element is a
            // BookshelfCollectionGridView.
            if (Element is BookshelfCollectionGridView onlyEmptyView && onlyEmptyView.ShowOnlyEmptyTemplate)
            {
                return 0;
            }

            if (!ShouldShowNoCollectionTemplate())
            {
                return position < Items.Count ? 1 : 2;
            }

            return position == 0 ? 0 : 2;
        }

        public override int ItemCount => CalculateItemCount();

        private int CalculateItemCount()
        {
            // In this mode only position 0 exists, and GetItemViewType gives it type 0.
            if (Element is BookshelfCollectionGridView view && view.ShowOnlyEmptyTemplate)
            {
                return 1;
            }

            return ShouldShowNoCollectionTemplate() ? base.ItemCount + 2 : base.ItemCount + 1;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case 0:
                {
                    var v = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListItemBookshelfNoContent,
                        parent, false);
                    return new CollectionEmptyViewHolder(v, Element as FastListView);
                }
                case 1:
                {
                    var v = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.ListItemBookshelfCollection, parent, false);
                    return new BookshelfCollectionGridViewHolder(v, Element);
                }
                case 2:
                {
                    var v = LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.ListItemBookshelfCollectionTrash, parent, false);
                    return new BookshelfCollectionTrashGridViewHolder(v, Element);
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The empty template's layout, button visibility and text are refreshed on every bind,
            // before the base binding runs.
            if (holder is CollectionEmptyViewHolder viewH)
            {
                viewH.UpdateLayout();
                viewH.UpdateButtonVisibility();
                viewH.UpdateText();
            }
            base.OnBindViewHolder(holder, position);
        }

        private bool ShouldShowNoCollectionTemplate()
        {
            return Items.Count == 0;
        }
    }
}
