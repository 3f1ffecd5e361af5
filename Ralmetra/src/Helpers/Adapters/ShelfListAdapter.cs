/*
 * Lays out the shelf as a list whose rows each hold up to _numColumns cells. SetList groups the
 * flat item list into rows by index divided by the column count. GetView inflates the row layout
 * for that count, builds up to three CellHolders, and SetCellContent fills or hides each cell.
 * Each clickable cell view carries an ItemInfoHolder with its row and cell index, and the click
 * handlers use it to find the ShelfItem in _items before raising ReadClick, DownloadClick,
 * CoverClick or CloseClick. Setting EditMode redraws the rows to show or hide the close icons, and
 * image loads are skipped once the weakly held activity is gone.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Square.Picasso;
using Ralmetra.Model.Shelf;
using Ralmetra.Controls;
using Android.Content;
using Android.App;
using Java.Lang;
using Ralmetra.Activities;
using System.Linq;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public class ShelfListAdapter : BaseShelfAdapter<List<ShelfItem>>
    {
        /// <summary>
        /// Shared tag key: a row view stores its ViewHolder under it, and each cell's container,
        /// cover, buttons and close icon store that cell's ItemInfoHolder under it.
        /// </summary>
        private const int ItemInfoHolderTag = 2130903070;

        protected bool _editMode = false;

        /// <summary>
        /// Rows of items, each at most _numColumns long; SetList refills the current list in place,
        /// and only a null input swaps in a new list.
        /// </summary>
        protected List<List<ShelfItem>> _items;

        /// <summary>
        /// This is the initial value of _items, so clearing _items also clears this same list.
        /// </summary>
        protected List<List<ShelfItem>> _emptyList;

        /// <summary>
        /// Read once from the list view; SetList divides by it, so it must not be 0, and GetView
        /// needs an entry for it in LayoutForNCols.
        /// </summary>
        protected int _numColumns = 0;

        private WeakReference<BaseActivity> _activity;

        public event EventHandler<ReadClickEventArgs> ReadClick;
        public event EventHandler<DownloadClickEventArgs> DownloadClick;

        public event EventHandler<CoverClickEventArgs> CoverClick;
        public event EventHandler<CloseClickEventArgs> CloseClick;

        /// <summary>
        /// Maps a column count to its row layout; a count with no entry makes GetView throw
        /// KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<int, int> LayoutForNCols = new Dictionary<int, int>();

        private object _itemsLock = new object();

        public BaseActivity Activity
        {
            get
            {
                // Returns null once the activity has been collected.
                BaseActivity activity = null;
                _activity.TryGetTarget(out activity);
                return activity;
            }
        }

        /// <summary>
        /// Each position is a whole row, so Count is the number of rows: 7 items in 3 columns give
        /// 3.
        /// </summary>
        public override List<ShelfItem> this[int position] => _items[position];
        public override int Count => _items.Count;
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                // A NullReferenceException from the redraw is ignored, so the new mode is still
                // kept.
                try
                {
                    NotifyDataSetChanged();
                }
                catch (NullReferenceException)
                {
                    //nothing
                }
            }
        }

        public ShelfListAdapter(BaseActivity context, ShelfListView listView)
        {
            _activity = new WeakReference<BaseActivity>(context);

            LayoutForNCols.Add(1, Resource.Layout.shelf_list_one_column);
            LayoutForNCols.Add(2, Resource.Layout.shelf_list_two_columns);
            LayoutForNCols.Add(3, Resource.Layout.shelf_list_three_columns);
            _numColumns = listView.NumColumns;
            _emptyList = new List<List<ShelfItem>>();
            _items = _emptyList;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        private CellHolder GetCellHolder(View view, int id)
        {
            // A layout without this cell id gives a null holder, which SetCellContent skips.
            var rl = (RelativeLayout)view.FindViewById(id);
            if (rl == null)
                return null;

            CellHolder cellHolder = new CellHolder()
            {
                Container = rl,
                Miniature = rl.FindViewById<ImageView>(Resource.Id.shelf_cell_miniature),
                Author = rl.FindViewById<CustomTextView>(Resource.Id.shelf_cell_author),
                Title = rl.FindViewById<CustomTextView>(Resource.Id.shelf_cell_title),
                DownloadButton = rl.FindViewById<ImageButton>(Resource.Id.shelf_cell_download_button),
                ReadButton = rl.FindViewById<ImageButton>(Resource.Id.shelf_cell_read_button),
                StatusIcon = rl.FindViewById<ImageView>(Resource.Id.shelf_item_status),
                FragmentSash = rl.FindViewById<ImageView>(Resource.Id.shelf_cell_fragment_sash),
                Close = rl.FindViewById<ImageView>(Resource.Id.shelf_cell_close_edit)
            };

            // Handlers are attached once, when the row is first inflated; recycled rows keep them,
            // so the handlers find their item through the tag and not through a captured index.
            cellHolder.DownloadButton.Click += DownloadButtonClick;
            cellHolder.ReadButton.Click += ReadButtonClick;
            cellHolder.Miniature.Click += MiniatureClick;
            cellHolder.Close.Click += EditCloseClick;

            var semiBoldPath = "DroidSerif.ttf";
            var boldPath = "DroidSerif-Bold.ttf";
            // Typefaces are fetched by asset file name: the regular serif for the author and the
            // bold one for the title.
            var semiBoldTypeface = TypefaceManager.Get(semiBoldPath);
            var boldTypeface = TypefaceManager.Get(boldPath);
            cellHolder.Author.SetTypeface(semiBoldTypeface, global::Android.Graphics.TypefaceStyle.Normal);
            cellHolder.Title.SetTypeface(boldTypeface, global::Android.Graphics.TypefaceStyle.Normal);

            return cellHolder;
        }

        private void SetCellContent(CellHolder cellHolder, List<ShelfItem> rowItems, int row, int cell)
        {
            if (cellHolder == null)
                return;

            // Cells beyond the row's length are hidden; for example, the last row of 7 items in 3
            // columns holds 1 item, so cells 1 and 2 are set to Gone.
            if ((cell + 1) > rowItems.Count)
            {
                // Visibility is changed only when it differs.
                if(cellHolder.Container.Visibility != ViewStates.Gone)
                    cellHolder.Container.Visibility = ViewStates.Gone;

                return;    
            }

            var item = rowItems[cell];
            cellHolder.Title.Text = item.Title;
            cellHolder.Author.Text = item.Author;

            // The holder already on the container is reused when the cell was filled before, and
            // the same object is tagged on all five views.
            var holder = cellHolder.Container.GetTag(ItemInfoHolderTag) as ItemInfoHolder;
            if (holder == null)
                holder = new ItemInfoHolder();

            // The click handlers use these indexes to find the item in _items.
            holder.Cell = cell;
            holder.Row = row;

            cellHolder.Miniature.SetTag(ItemInfoHolderTag, holder);
            // Read shows only for downloaded items and Download only for items neither downloaded
            // nor downloading, so both are hidden while a download runs.
            cellHolder.ReadButton.Visibility = item.IsDownloaded ? ViewStates.Visible : ViewStates.Gone;
            cellHolder.ReadButton.SetTag(ItemInfoHolderTag, holder);
            cellHolder.DownloadButton.Visibility = !item.IsDownloaded && !item.DownloadInProgress ? ViewStates.Visible : ViewStates.Gone;
            cellHolder.DownloadButton.SetTag(ItemInfoHolderTag, holder);


            // Sets the status icon and the sample sash for this item.
            cellHolder.Update(item);

            UseActivity((activity) =>
            {
                var miniature = cellHolder.Miniature;
                // Tagging requests with the adapter groups them in Picasso so they can be paused
                // or cancelled together; low priority lets other loads go first.
                Picasso.With(activity).Load(item.CoverUrl)
                    .Tag(this)
                    .Priority(Picasso.Priority.Low)
                    .Placeholder(Resource.Drawable.cover_placeholder)
                    .Fit().Into(miniature);
            });

            if (cellHolder.Container.Visibility != ViewStates.Visible)
                cellHolder.Container.Visibility = ViewStates.Visible;

            cellHolder.Container.SetTag(ItemInfoHolderTag, holder);
            cellHolder.Close.SetTag(ItemInfoHolderTag, holder);
            // The close icon follows EditMode on every bind, so a redraw after toggling the mode
            // updates all visible cells.
            cellHolder.Close.Visibility = _editMode ? ViewStates.Visible : ViewStates.Gone;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (view == null)
            {
                // New rows get the layout for the current column count; cells that layout lacks
                // come back as null holders.
                view = Activity.LayoutInflater.Inflate(LayoutForNCols[_numColumns], parent, false);
                holder = new ViewHolder();
                holder.Cell1 = GetCellHolder(view, Resource.Id.shelf_list_cell1);
                holder.Cell2 = GetCellHolder(view, Resource.Id.shelf_list_cell2);
                holder.Cell3 = GetCellHolder(view, Resource.Id.shelf_list_cell3);
                view.SetTag(ItemInfoHolderTag, holder);
            }
            else
            {
                // A recycled row keeps its cell holders and their click handlers, and only its
                // content is rebound below.
                holder = (ViewHolder)convertView.GetTag(ItemInfoHolderTag);
            }

            var rowItems = _items[position];
            // Cell indexes 0, 1 and 2 are filled in turn, and cells past the row's length are
            // hidden.
            SetCellContent(holder.Cell1, rowItems, position, 0);
            SetCellContent(holder.Cell2, rowItems, position, 1);
            SetCellContent(holder.Cell3, rowItems, position, 2);

            return view;
        }

        public void SetList(List<ShelfItem> list, bool notifyDsChanged = true)
        {
            if (list != null)
            {
                // Each item is paired with its index and grouped by index / _numColumns; with 3
                // columns, indexes 0 to 6 give rows [0,1,2], [3,4,5] and [6], and GroupBy keeps
                // the rows in first-seen order.
                var grouped = list
                    .Select((x, i) => new { Position = i, Value = x })
                    .GroupBy(x => x.Position / _numColumns)
                    .Select(x => x.Select(v => v.Value).ToList()).ToList();

                _items.Clear();
                _items.AddRange(grouped);
            }
            else
            {
                // A null input gives an empty shelf.
                _items = new List<List<ShelfItem>>();
            }

            // With false, the list view is not told about the new rows until a later notification.
            if (notifyDsChanged)
                NotifyDataSetChanged();
        }

        private void ReadButtonClick(object sender, System.EventArgs e)
        {
            // The tag set in SetCellContent gives the row and cell, and the item is looked up in
            // the current _items when the click happens.
            ItemInfoHolder holder = (sender as ImageButton).GetTag(ItemInfoHolderTag) as ItemInfoHolder;
            var item = _items[holder.Row][holder.Cell];

            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // null it.
            EventHandler<ReadClickEventArgs> handler = ReadClick;
            if (handler != null)
            {
                handler(this, new ReadClickEventArgs(item));
            }
        }

        private void DownloadButtonClick(object sender, System.EventArgs e)
        {
            ItemInfoHolder holder = (sender as ImageButton).GetTag(ItemInfoHolderTag) as ItemInfoHolder;
            var item = _items[holder.Row][holder.Cell];

            EventHandler<DownloadClickEventArgs> handler = DownloadClick;
            if (handler != null)
            {
                handler(this, new DownloadClickEventArgs(item));
            }
        }

        private void MiniatureClick(object sender, System.EventArgs e)
        {
            // Cover taps come from the miniature, which SetCellContent tags in the same way as the
            // buttons.
            ItemInfoHolder holder = (sender as ImageView).GetTag(ItemInfoHolderTag) as ItemInfoHolder;
            var item = _items[holder.Row][holder.Cell];

            EventHandler<CoverClickEventArgs> handler = CoverClick;
            if (handler != null)
            {
                handler(this, new CoverClickEventArgs(item));
            }
        }

        private void EditCloseClick(object sender, System.EventArgs e)
        {
            // The close icon is visible only in edit mode, so this handler runs only then.
            ItemInfoHolder holder = (sender as ImageView).GetTag(ItemInfoHolderTag) as ItemInfoHolder;
            var item = _items[holder.Row][holder.Cell];

            EventHandler<CloseClickEventArgs> handler = CloseClick;
            if (handler != null)
            {
                handler(this, new CloseClickEventArgs(item));
            }
        }

        private void UseActivity(Action<BaseActivity> action)
        {
            BaseActivity controller = null;
            // If the activity has been collected, the action is skipped.
            if (_activity.TryGetTarget(out controller))
                action(controller);
        }

        #region Events args

        public class ReadClickEventArgs : BaseEventArgs
        {
            public ReadClickEventArgs(ShelfItem item)
                : base(item)
            {
            }
        }

        public class DownloadClickEventArgs : BaseEventArgs
        {
            public DownloadClickEventArgs(ShelfItem item)
                : base(item)
            {
            }
        }

        #endregion


        #region Holder classes

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored as a view tag.
        /// </summary>
        private class ItemInfoHolder : Java.Lang.Object
        {
            public int Cell { get; set; }
            public int Row { get; set; }
        }

        private class CellHolder : Java.Lang.Object
        {
            public RelativeLayout Container { get; set; }
            public ImageView Miniature { get; set; }
            public CustomTextView Author { get; set; }
            public CustomTextView Title { get; set; }
            public ImageButton DownloadButton { get; set; }
            public ImageButton ReadButton { get; set; }
            public ImageView FragmentSash { get; set; }
            public ImageView StatusIcon { get; set; }
            public ImageView Close { get; set; }

            /// <summary>
            /// Shows the syncing icon while a download runs and the offline icon otherwise, hides
            /// the icon once the item is downloaded, and shows the sash only for samples.
            /// </summary>
            public void Update(ShelfItem item)
            {
                if (item.DownloadInProgress)
                {
                    StatusIcon.SetImageResource(Resource.Drawable.content_status_syncing);
                }
                else
                {
                    StatusIcon.SetImageResource(Resource.Drawable.content_status_offline);
                }

                StatusIcon.Visibility = item.IsDownloaded ? ViewStates.Gone : ViewStates.Visible;
                FragmentSash.Visibility = item.IsSample ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private class ViewHolder : Java.Lang.Object
        {
            public CellHolder Cell1 { get; set; }
            public CellHolder Cell2 { get; set; }
            public CellHolder Cell3 { get; set; }

            /// <summary>
            /// Disposes the three cell holders along with the row holder and clears the references.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (Cell1 != null) Cell1.Dispose();
                if (Cell2 != null) Cell2.Dispose();
                if (Cell3 != null) Cell3.Dispose();
                Cell3 = Cell2 = Cell1 = null;
                base.Dispose(disposing);
            }
        }

        #endregion

    }
}
