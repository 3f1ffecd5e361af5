/*
 * Splits the view model's flat shelf items into rows of NumColumns items and shows each row
 * through a layout that holds up to three cells. The constructor must set LayoutForNCols and
 * NumColumns before calling RefreshItems, because the grouping divides by NumColumns and GetView
 * picks its layout by it. GetView binds each cell through CellHolder. SetCellContent stores an
 * ItemInfoHolder with the row and cell under the shelf_tile tag key on every clickable subview.
 * Each click handler reads that tag back to find its item in Items and passes it to the matching
 * ViewModel action. Item changes reach the adapter through OnViewModelPropertyChanged, which
 * rebuilds Items on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Com.Github.Lzyzsd.Circleprogress;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Square.Picasso;
using Ralmetra.Core.Utils.Diag;
using View = global::Android.Views.View;
using DonutProgress = Com.Github.Lzyzsd.Circleprogress.DonutProgress;
using ImageButton = global::Android.Widget.ImageButton;
using ProgressBar = global::Android.Widget.ProgressBar;

namespace Ralmetra.Helpers.Adapters
{
    using Log = Ralmetra.Core.Utils.Diag.Log;

    public class ShelvesListAdapter : BaseShelvesAdapter<List<BookshelfItem>>
	{
        /// <summary>
        /// Holds the row and cell indices into Items for one cell. It derives from Java.Lang.Object
        /// because View.SetTag only accepts Java objects.
        /// </summary>
        private class ItemInfoHolder : Java.Lang.Object
        {
            public int Cell { get; set; }
            public int Row { get; set; }
        }

        /// <summary>
        /// Binds one cell's views to a BookshelfItem. Cells are reused across rows, so each Update
        /// path sets visibility and text for every view it touches instead of relying on earlier
        /// state.
        /// </summary>
        private class CellHolder : BaseCellHolder
        {
            protected override int CoverWidthDimen => Resource.Dimension.shelf_list_cover_width;

            public CustomTextView ProductAuthor { get; set; }
            public CustomTextView ProductTitle { get; set; }

            /// <summary>
            /// Only this holder reads these icons. They may be null when the inflated layout has no
            /// such views, which Update checks for.
            /// </summary>
            public ImageView EbookItemImageView { private get; set; }
            public ImageView AudioItemImageView { private get; set; }

            public CellHolder(BaseAdapter adapter) : base(adapter)
            {
            }

            public override void Update(Activity activity, BookshelfItem item)
            {
                base.Update(activity, item);
                // Collection cells get top padding in UpdateCollectionBookShelfItem, so other item
                // kinds reset it to zero. Without this reset, a recycled cell that last showed a
                // collection would keep the offset.
                if (!(item is CollectionBookshelfItem))
                {
                    Cover.SetPadding(0, 0, 0, 0);
                }
                // Edit mode applies only to real items: the add-book, add-collection and trash
                // placeholders are excluded, and so are collections that are not custom. For
                // example, a custom collection in edit mode gives true, while a built-in
                // collection gives false.
                var isEditMode = ViewModel.IsInEditMode &&
                                 !(item is AddCollectionBookshelfItem) &&
                                 !(item is AddBookBookshelfItem) &&
                                 !(item is TrashCollectionBookshelfItem) &&
                                 (!(item is CollectionBookshelfItem) || ((CollectionBookshelfItem)item).IsCustom);
                bool isTrashBookshelf = item is TrashCollectionBookshelfItem;
                bool isManualAdded = item is BookBookshelfItem bbookshelfItem && bbookshelfItem.IsManual;
                // The edit icon also needs CanEdit, and it stays hidden for the trash shelf and
                // for manually added books.
                Edit.Visibility = isEditMode && CanEdit && !isTrashBookshelf && !isManualAdded ? ViewStates.Visible : ViewStates.Gone;
                // Both format icons are hidden here whenever the layout contains them.
                if (AudioItemImageView == null || EbookItemImageView == null)
                    return;
                AudioItemImageView.Visibility = ViewStates.Gone;
                EbookItemImageView.Visibility = ViewStates.Gone;
            }

            private void SetAvailableFormatIcons(BookBookshelfItem item)
            {
                AudioItemImageView.Visibility = item.HasAudioContent && !item.AudioContentIsArtificial ? ViewStates.Visible : ViewStates.Gone;
                if(AudioItemImageView.Visibility == ViewStates.Visible)
					AudioItemImageView.SetImageResource(Resource.Drawable.audio);

                EbookItemImageView.Visibility = item.HasEpubContent ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Placeholder tiles show their caption in ProductTitle, taking the text the base call
            /// put in Title. The author and the reading progress are hidden.
            /// </summary>
            protected override void UpdateAddBookShelfItem(Context context)
            {
                base.UpdateAddBookShelfItem(context);
                ProductAuthor.Visibility = ViewStates.Gone;
                ProductTitle.Text = Title.Text;
                ProductTitle.Visibility = ViewStates.Visible;
                ReadingProgressBar.Visibility = ViewStates.Gone;
            }

            protected override void UpdateAddCollectionBookShelfItem(Context context)
            {
                base.UpdateAddCollectionBookShelfItem(context);
                ProductAuthor.Visibility = ViewStates.Gone;
                ProductTitle.Text = Title.Text;
                ProductTitle.Visibility = ViewStates.Visible;
                ReadingProgressBar.Visibility = ViewStates.Gone;
            }

            protected override void UpdateCollectionBookShelfItem(Context context, CollectionBookshelfItem item, int coverWidth)
            {
                base.UpdateCollectionBookShelfItem(context, item, coverWidth);
                // Converts 10 dp to pixels. For example, at density 2.0 this gives 20 px of top
                // padding.
                var paddingTop = 10f * context.Resources.DisplayMetrics.Density;
                Cover.SetPadding(0, (int)paddingTop, 0, 0);
                // Shows the count followed by the localized word form that the localizer picks for
                // item.Count under the "book_" key prefix.
                ProductAuthor.Text = $"{item.Count} {IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("book_", item.Count)}";
                ProductAuthor.Visibility = ViewStates.Visible;
                Title.Text = item.Name;
                // The collection name is shown below the cover through ProductTitle, not in the
                // overlay Title.
                Title.Visibility = ViewStates.Gone;
                ProductTitle.Text = item.Name;
                ProductTitle.Visibility = ViewStates.Visible;
                ReadingProgressBar.Visibility = ViewStates.Gone;
            }

            protected override void UpdateBookShelfItem(Context context, BookBookshelfItem bookShelfItem, int coverWidth)
            {
                base.UpdateBookShelfItem(context, bookShelfItem, coverWidth);
                ProductAuthor.Text = bookShelfItem.Author;
                ProductAuthor.Visibility = ViewStates.Visible;
                Title.Text = bookShelfItem.Title;
                // The overlay Title is shown only when the book has no cover URL, so it stands in
                // for the missing cover image.
                Title.Visibility = bookShelfItem.HasCoverUrl ? ViewStates.Gone : ViewStates.Visible;
                ProductTitle.Text = Title.Text; 
                // ProductTitle copies the Title text but is shown only when the item reports
                // HasTitle.
                ProductTitle.Visibility = bookShelfItem.HasTitle ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Row-level holder stored as the row view's tag. A cell is null when the inflated layout
        /// has no container with that id.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public CellHolder Cell1 { get; set; }
            public CellHolder Cell2 { get; set; }
            public CellHolder Cell3 { get; set; }}

        #region Private fields

        /// <summary>
        /// Maps a column count to its row layout. Only 1, 2 and 3 are registered, and GetView looks
        /// the layout up by NumColumns.
        /// </summary>
        protected readonly Dictionary<int, int> LayoutForNCols = new Dictionary<int, int>();
        /// <summary>
        /// Grouped rows of items. The indexer, Count and RefreshItems lock on this list.
        /// RefreshItems clears and refills it in place, so the lock object never changes.
        /// </summary>
        protected List<List<BookshelfItem>> Items = new List<List<BookshelfItem>>();
        /// <summary>
        /// Read once from the list view in the constructor. It drives both the grouping in
        /// RefreshItems and the layout choice in GetView.
        /// </summary>
        protected int NumColumns;

        #endregion

        #region Constructor, destructor

        public ShelvesListAdapter(Activity activity, ShelfListView listView) : base(activity)
        {
            LayoutForNCols.Add(1, Resource.Layout.shelf_cell_1);
            LayoutForNCols.Add(2, Resource.Layout.shelf_cell_2);
            LayoutForNCols.Add(3, Resource.Layout.shelf_cell_3);
            NumColumns = listView.NumColumns;

            // Runs after NumColumns is set, because the grouping divides positions by it.
            RefreshItems();
        }

        #endregion

        #region Public adapter

        /// <summary>
        /// Returns a whole row, not a single shelf item.
        /// </summary>
        public override List<BookshelfItem> this[int position]
        {
            get
            {
                lock (Items)
                {
                    return Items[position];
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (Items)
                {
                    return Items.Count;
                }
            }
        }

        /// <summary>
        /// The id is the row position, so it refers to a different row after a regrouping.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        #endregion

        #region Private adapter

        /// <summary>
        /// Returns null when the inflated layout has no container with this id. Event handlers are
        /// attached only here, when a holder is created. A recycled row reuses its holder, so it
        /// never gets duplicate subscriptions.
        /// </summary>
        private CellHolder GetCellHolder(View view, int id)
        {
            var container = (RelativeLayout) view.FindViewById(id);
            if (container == null)
                return null;
            var cellHolder = new CellHolder(this)
            {
                Container = container,
                Cover = container.FindViewById<ImageView>(Resource.Id.shelf_element_cover),
                Remove = container.FindViewById<ImageView>(Resource.Id.shelf_element_remove),
                Edit = container.FindViewById<ImageView>(Resource.Id.shelf_element_edit),
                ProductAuthor = container.FindViewById<CustomTextView>(Resource.Id.shelf_item_book_author),
                ProductTitle = container.FindViewById<CustomTextView>(Resource.Id.shelf_item_book_title),
                Title = container.FindViewById<CustomTextView>(Resource.Id.shelf_element_title),
                FragmentSash = container.FindViewById<View>(Resource.Id.shelf_element_book_fragment_bar),
                FragmentSashCaption = container.FindViewById<TextView>(Resource.Id.shelf_element_book_fragment_bar_text),
                StatusIcon = container.FindViewById<ImageView>(Resource.Id.shelf_element_status),
                CollectionCover = container.FindViewById<View>(Resource.Id.shelf_element_collection_container),
                Count = container.FindViewById<TextView>(Resource.Id.shelf_element_count),
                Picked = container.FindViewById<ImageButton>(Resource.Id.shelf_element_picked),
                CollectionTop = container.FindViewById<ImageView>(Resource.Id.shelf_element_collection_top),
                ActionIcon = container.FindViewById<ImageView>(Resource.Id.shelf_element_actionicon),
                AudioItemImageView = container.FindViewById<ImageView>(Resource.Id.AudioItemImageView),
                EbookItemImageView = container.FindViewById<ImageView>(Resource.Id.EbookItemImageView),
                DownloadProgress = container.FindViewById<DonutProgress>(Resource.Id.shelf_element_download_progress),
                ReadingProgressBar = container.FindViewById<ProgressBar>(Resource.Id.shelf_element_reading_progress),
                MarkAsRead = container.FindViewById<ImageView>(Resource.Id.shelf_element_mark_as_read),
                UserRating = container.FindViewById<ImageView>(Resource.Id.shelf_element_user_rating)
            };

            // Lets the collection cover area receive clicks, which BookCoverClick handles.
            cellHolder.CollectionCover.Clickable = true;

            cellHolder.Cover.SetImageResource(Resource.Drawable.cover_new_collection);

            cellHolder.CollectionCover.Click += BookCoverClick;
            cellHolder.Cover.Click += BookCoverClick;
            cellHolder.Remove.Click += RemoveClickAction;
            cellHolder.Edit.Click += EditClickAction;
            cellHolder.Picked.Click += PickedClick;
            cellHolder.Container.Click += ContainerOnClick;
            cellHolder.MarkAsRead.Click += MarkAsReadClick;
            cellHolder.UserRating.Click += UserRatingClick;

            // Author and product title use different serif typefaces, loaded through
            // TypefaceManager.
            var author = TypefaceManager.Get("DroidSerif.ttf");
            var title = TypefaceManager.Get("DroidSerif-Bold.ttf");
            cellHolder.ProductAuthor.SetTypeface(author, TypefaceStyle.Normal);
            cellHolder.ProductTitle.SetTypeface(title, TypefaceStyle.Normal);

            return cellHolder;
        }

        /// <summary>
        /// Fills one cell of a row or hides it. A null holder means the layout has no such cell.
        /// </summary>
        private void SetCellContent(CellHolder cellHolder, IReadOnlyList<BookshelfItem> rowItems, int row, int cell)
        {
            if (cellHolder == null)
                return;

            // Hides cells past the end of a short row. For example, 7 items with 3 columns leave a
            // last row of 1 item, so cells 1 and 2 are hidden.
            if (cell + 1 > rowItems.Count)
            {
                cellHolder.Container.Visibility = ViewStates.Gone;
                return;
            }

            var item = rowItems[cell];
            // Reuses the tag object the container already carries, if any, and updates its indices
            // for the row now shown.
            var info = cellHolder.Container.GetTag(Resource.Layout.shelf_tile) as ItemInfoHolder ?? new ItemInfoHolder();
            info.Cell = cell;
            info.Row = row;

            // The content is updated before the container is made visible.
            cellHolder.Update(Activity, item);

            cellHolder.Container.Visibility = ViewStates.Visible;

            // Every clickable subview gets the same info object, so GetViewHolder resolves the
            // item no matter which view raised the click.
            cellHolder.Container.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.Remove.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.Edit.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.Picked.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.CollectionCover.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.Cover.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.ReadingProgressBar.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.MarkAsRead.SetTag(Resource.Layout.shelf_tile, info);
            cellHolder.UserRating.SetTag(Resource.Layout.shelf_tile, info);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
			ViewHolder holder;
			if (view == null)
            {
                // Throws KeyNotFoundException if NumColumns is not 1, 2 or 3.
                view = Activity.LayoutInflater.Inflate(LayoutForNCols[NumColumns], parent, false);
                holder = new ViewHolder
                {
                    Cell1 = GetCellHolder(view, Resource.Id.shelf_list_item_cell1),
                    Cell2 = GetCellHolder(view, Resource.Id.shelf_list_item_cell2),
                    Cell3 = GetCellHolder(view, Resource.Id.shelf_list_item_cell3),
                };
                // The row view uses the same shelf_tile tag key for its ViewHolder that the cell
                // subviews use for ItemInfoHolder. These are different views, so the two tags
                // never collide.
                view.SetTag(Resource.Layout.shelf_tile, holder);
            }
            else
            {
                holder = (ViewHolder) convertView.GetTag(Resource.Layout.shelf_tile);
            }

            // Unlike the indexer, this reads Items without taking the lock.
            var row = Items[position];
            // Position is passed as the row, and 0 to 2 as the cell indices that the click
            // handlers later use.
            SetCellContent(holder.Cell1, row, position, 0);
            SetCellContent(holder.Cell2, row, position, 1);
            SetCellContent(holder.Cell3, row, position, 2);
            return view;
        }

		private void RefreshItems()
		{
			Log.Verbose(this, "RefreshItems start");

		    // Does nothing when Activity is null. Off the UI thread, the work is queued, so the
		    // "finished" log below can appear before the rebuild has run.
		    Activity?.RunOnUiThread(() =>
            {
                lock (Items)
                {
                    // Groups by position divided by NumColumns. For example, 7 items with 3
                    // columns give rows 0–2, 3–5 and 6. GroupBy keeps the order in which groups
                    // and items first appear.
                    var sitems = ViewModel.Items.Select((x, i) => new {Position = i, Value = x}).GroupBy(x => x.Position/NumColumns, x => x.Value).Select(x => x.ToList()).ToList();
                    Items.Clear();
                    Items.AddRange(sitems);
                }

                // Any exception from NotifyDataSetChanged is logged at verbose level and not
                // rethrown.
                try
                {
                    NotifyDataSetChanged();
                }
                catch (Exception e)
                {
                    Log.Verbose(this, e.Message + Environment.NewLine + e.StackTrace);
                }
            });

			Log.Verbose(this, "RefreshItems finished");
		}

		#region Cell listener

		/// <summary>
		/// A tap on the container and a tap on the cover both call TouchCover.
		/// </summary>
		private void ContainerOnClick(object sender, EventArgs eventArgs)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            // Indexes Items without the lock, using the row and cell stored by SetCellContent.
            var item = Items[info.Row][info.Cell];
            ViewModel.TouchCover(item);
        }

        private void BookCoverClick(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var item = Items[info.Row][info.Cell];
            ViewModel.TouchCover(item);
        }

        /// <summary>
        /// Manually added books are removed from the shelf at once, with true passed to
        /// RemoveFromShelf. Every other item goes through the remove dialog.
        /// </summary>
        private void RemoveClickAction(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var item = Items[info.Row][info.Cell];
            if (item is BookBookshelfItem book)
            {
                if (book.IsManual)
                {
                    ViewModel.RemoveFromShelf(book.Id, true);
                    return;
                }
            }
            
            ViewModel.ShowRemoveDialog(item);
        }

        /// <summary>
        /// The edit icon switches the view model into picking mode, starting from this item.
        /// </summary>
        private void EditClickAction(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var item = Items[info.Row][info.Cell];
            ViewModel.EnterPickingMode(item);
        }

        private void PickedClick(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var item = Items[info.Row][info.Cell];
            ViewModel.TogglePickingSelection(item);
        }

        /// <summary>
        /// Acts only on books. Taps on collections or placeholders do nothing here.
        /// </summary>
        private void MarkAsReadClick(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var book = Items[info.Row][info.Cell] as BookBookshelfItem;
            if (book != null)
                ViewModel.MarkAsRead(book.Id, book.CoverUrl, book.IsLocal);
        }
		
		/// <summary>
		/// Acts only on books, passing the book's current rating to the dialog.
		/// </summary>
		private void UserRatingClick(object sender, EventArgs e)
        {
            var info = GetViewHolder(sender);
            if (info == null)
                return;

            var book = Items[info.Row][info.Cell] as BookBookshelfItem;
            if (book != null)
                ViewModel.ShowUserRatingDialog(book.Id, book.CoverUrl, book.UserRating);
        }

        /// <summary>
        /// Returns the cell's ItemInfoHolder, or null when the sender is not a View or its tag is
        /// something else.
        /// </summary>
        private static ItemInfoHolder GetViewHolder(object sender)
        {
            var view = sender as View;
            if (view == null)
                return null;
            return view.GetTag(Resource.Layout.shelf_tile) as ItemInfoHolder;
        }

        #endregion

        #endregion

        /// <summary>
        /// Only changes to ViewModel.Items trigger a rebuild. All other property names return
        /// early.
        /// </summary>
        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            if (propertyName != nameof(ViewModel.Items))
                return;

		    Log.Verbose(this, $"ViewModel.PropertyChanged propertyName={propertyName}");
		    Log.Verbose(this, "ViewModel.PropertyChanged before RefreshItems()");
		    RefreshItems();
		    Log.Verbose(this, "ViewModel.PropertyChanged after RefreshItems()");
        }
    }
}
