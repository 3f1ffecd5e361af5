/*
 * Supplies the chooser list's RecyclerView with either a single empty-state row or one row per
 * item. When the element is a ChooseCollectionListView with ShowOnlyEmptyTemplate set, ItemCount
 * is 1 and every position reports the empty view type. Otherwise the count is Items.Count and
 * every position reports the item type. OnCreateViewHolder inflates the matching layout and passes
 * the list element, so holders can reach its binding context.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers.ChooseCollection;
using Ralmetra.Options.Publication;
using Ralmetra.Shelf.Collection;
using System;
using System.Collections.ObjectModel;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Ralmetra.Droid.Renderers.ChooseCollectionList
{
    public class ChooseCollectionListAdapter
        : CollectionAdapterBase<ICollectionChooseViewModel, FastListView>
    {
        /// <summary>
        /// View type ids returned by GetItemViewType and switched on in OnCreateViewHolder; the two
        /// values must stay distinct.
        /// </summary>
        private const int ViewTypeEmpty = 0;
        private const int ViewTypeItem = 1;

        public ChooseCollectionListAdapter(FastListView element,
            ObservableCollection<ICollectionModel> items) : base(element, items)
        {
        }

        protected ChooseCollectionListAdapter(IntPtr javaReference,
            global::Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ViewTypeEmpty:
                    var emptyView = LayoutInflater
                        .From(parent.Context)
                        .Inflate(Resource.Layout.view_list_item_choose_collection_empty, parent, false);

                    return new ChooseCollectionEmptyViewHolder(emptyView, Element);
                case ViewTypeItem:
                    var view = LayoutInflater
                        .From(parent.Context)
                        .Inflate(Resource.Layout.view_list_item_choose_collection, parent, false);

                    return new ChooseCollectionListViewHolder(view, Element);
                default:
                    // Only the two constants come out of GetItemViewType, so any other value is
                    // rejected.
                    throw new ArgumentOutOfRangeException(nameof(viewType));
            }
        }

        /// <summary>
        /// With 3 items the count is 1 if the flag is set and 3 if not. With 0 items and the flag
        /// unset, the list shows nothing rather than the empty row.
        /// </summary>
        public override int ItemCount => ShowEmptyTemplate() ? 1 : Items.Count;

        public override int GetItemViewType(int position)
        {
            if (ShowEmptyTemplate())
            {
                return ViewTypeEmpty;
            }

            return ViewTypeItem;
        }

        /// <summary>
        /// False for any element that is not a ChooseCollectionListView, whatever its contents.
        /// </summary>
        private bool ShowEmptyTemplate()
        {
            return Element is ChooseCollectionListView chooseCollectionListView
                   && chooseCollectionListView.ShowOnlyEmptyTemplate;
        }
    }
}
