/*
 * Adapts the bookshelf's Kindle publication collection to a RecyclerView grid with two view types.
 * When the element is a KindleBookshelfPublicationGridView with ShowOnlyEmptyTemplate set, the
 * adapter reports exactly one item of the empty type, whatever the collection holds. Otherwise it
 * reports one publication cell per item. Publication cells take their height from the element's
 * row height and, unless auto layout is on, their width from its minimum item width. The empty
 * cell reuses the list's empty layout and holder.
 */
using System;
using System.Collections.ObjectModel;
using Android.Content;

using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;

using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers.KindleBookshelf;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Kindle.Publication;

using Optional;
using static Optional.Unsafe.OptionUnsafeExtensions;

namespace Ralmetra.Droid.Renderers.KindleBookshelfPublicationGrid
{
    public class KindleBookshelfPublicationGridAdapter : KindlePublicationGridAdapter<KindleBookshelfPublicationGridViewHolder, IBookshelfViewModel>
    {
        const int PublicationItemViewType = 0;
        const int EmptyViewType = 1;

        #region Construction

        public KindleBookshelfPublicationGridAdapter(FastGridView element, ObservableCollection<IKindlePublicationModel> items)
            : base(element, items)
        {
        }

        protected KindleBookshelfPublicationGridAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion


        #region Properties

        /// <summary>
        /// Example: with the empty template shown and 12 items, the count is 1; with it off and 0
        /// items, the count is 0 and no empty row appears.
        /// </summary>
        public override int ItemCount => ShowEmptyTemplate() ? 1 : Items.Count;

        #endregion


        #region KindlePublicationListAdapter member

        /// <summary>
        /// The position is ignored because the empty template replaces all items instead of being
        /// added to them, so every row has the same type.
        /// </summary>
        public override int GetItemViewType(int position) => ShowEmptyTemplate()
            ? EmptyViewType
            : PublicationItemViewType;

        /// <summary>
        /// Any view type other than the two constants throws, so a new type needs a case here and
        /// in GetItemViewType.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => viewType switch
        {
            PublicationItemViewType => CreatePublicationItemViewHolder(parent),
            EmptyViewType => CreateEmptyViewHolder(parent),
            _ => throw new ArgumentOutOfRangeException(nameof(viewType))
        };

        #endregion


        #region Private methods

        KindleBookshelfPublicationGridViewHolder CreatePublicationItemViewHolder(ViewGroup parent)
        {
            var view =
                parent.InflateView(Resource.Layout.kindle_bookshelf_publication_grid_item_view)
                    .Map(ApplyPublicationItemLayoutParameters)
                    .ValueOrFailure();

            return new KindleBookshelfPublicationGridViewHolder(view, ElementHandle);
        }

        /// <summary>
        /// Sizes are given in dp and converted to pixels for the view's context; a view without
        /// layout parameters is returned unchanged.
        /// </summary>
        View ApplyPublicationItemLayoutParameters(View view)
        {
            view.LayoutParameters.SomeNotNull()
                .MatchSome(layoutParams =>
                {
                    // With AutoLayout on, the width from the inflated layout is kept.
                    if (!ElementHandle.AutoLayout)
                        layoutParams.Width = view.Context.DpToPixels(ElementHandle.MinItemWidth);
                    layoutParams.Height = view.Context.DpToPixels(ElementHandle.RowHeight);
                    // Reassigning LayoutParameters makes the view apply the changed sizes.
                    view.LayoutParameters = layoutParams;
                });

            return view;
        }

        KindlePublicationEmptyViewHolder CreateEmptyViewHolder(ViewGroup parent)
        {
            var view = parent.InflateView(Resource.Layout.kindle_bookshelf_publication_list_item_view_empty).ValueOrFailure();
            return new KindlePublicationEmptyViewHolder(view, ElementHandle);
        }

        /// <summary>
        /// False for any other grid element type, so those elements always show their items.
        /// </summary>
        bool ShowEmptyTemplate() => ElementHandle is KindleBookshelfPublicationGridView element && element.ShowOnlyEmptyTemplate;

        #endregion
    }
}
