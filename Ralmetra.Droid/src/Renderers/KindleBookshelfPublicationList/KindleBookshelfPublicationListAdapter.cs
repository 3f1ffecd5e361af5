/*
 * Adapts the bookshelf's Kindle publication collection to a RecyclerView list. When the element is
 * a KindleBookshelfPublicationListView with ShowOnlyEmptyTemplate set, the list shows one
 * empty-state row in place of every publication. Otherwise each item gets a row inflated from the
 * list item layout.
 */
using System;
using System.Collections.ObjectModel;

using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;

using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;
using Ralmetra.Droid.Renderers.KindleBookshelf;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationList
{
    public class KindleBookshelfPublicationListAdapter : KindlePublicationListAdapter<KindleBookshelfPublicationListViewHolder, IBookshelfViewModel>
    {
        const int PublicationItemViewType = 0;
        const int EmptyViewType = 1;

        #region Construction

        public KindleBookshelfPublicationListAdapter(FastListView element, ObservableCollection<IKindlePublicationModel> items)
            : base(element, items)
        {
        }

        protected KindleBookshelfPublicationListAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Example: 5 items with the empty template on gives a count of 1; with it off, 5.
        /// </summary>
        public override int ItemCount => ShowEmptyTemplate() ? 1 : Items.Count;

        #endregion


        #region KindlePublicationListAdapter member

        /// <summary>
        /// The position is ignored because the two states never mix in one list.
        /// </summary>
        public override int GetItemViewType(int position) => ShowEmptyTemplate()
            ? EmptyViewType
            : PublicationItemViewType;

        /// <summary>
        /// Unknown view types throw, so this switch and GetItemViewType must stay in step.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => viewType switch
        {
            PublicationItemViewType => CreatePublicationItemViewHolder(parent),
            EmptyViewType => CreateEmptyViewHolder(parent),
            _ => throw new ArgumentOutOfRangeException(nameof(viewType))
        };

        #endregion


        #region Private methods

        KindleBookshelfPublicationListViewHolder CreatePublicationItemViewHolder(ViewGroup parent)
        {
            // ValueOrFailure throws if InflateView yields no view, so a missing layout fails when
            // the row is created.
            var view = parent.InflateView(Resource.Layout.kindle_bookshelf_publication_list_item_view).ValueOrFailure();
            return new KindleBookshelfPublicationListViewHolder(view, ElementHandle);
        }

        KindlePublicationEmptyViewHolder CreateEmptyViewHolder(ViewGroup parent)
        {
            var view = parent.InflateView(Resource.Layout.kindle_bookshelf_publication_list_item_view_empty).ValueOrFailure();
            return new KindlePublicationEmptyViewHolder(view, ElementHandle);
        }

        /// <summary>
        /// Other element types never show the empty template.
        /// </summary>
        bool ShowEmptyTemplate() => ElementHandle is KindleBookshelfPublicationListView element && element.ShowOnlyEmptyTemplate;
        #endregion
    }
}
