using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Com.Github.Lzyzsd.Circleprogress;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using View = global::Android.Views.View;
using ImageButton = global::Android.Widget.ImageButton;
using ProgressBar = global::Android.Widget.ProgressBar;

namespace Ralmetra.Helpers.Adapters
{
    using Log = Ralmetra.Core.Utils.Diag.Log;

    /// <summary>
    /// Adapter for the shelf grid (ShelfView): one tile (shelf_tile) a position, rowHeight tall, its cover
    /// columnWidth wide, as ShelvesFragment measures them; the grid's counterpart of ShelvesListAdapter, whose
    /// taps it hands to the view model the same way.
    /// </summary>
    public class ShelvesAdapter : BaseShelvesAdapter<BookshelfItem>
    {
        private class PositionHolder : Java.Lang.Object
        {
            public int Position { get; set; }
        }

        private class CellHolder : BaseCellHolder
        {
            protected override int CoverWidthDimen => Resource.Dimension.shelf_list_cover_width;

            public CellHolder(BaseAdapter adapter) : base(adapter)
            {
            }
        }

        private readonly List<BookshelfItem> _items = new List<BookshelfItem>();
        private readonly int _rowHeight;
        private readonly int _columnWidth;

        public ShelvesAdapter(Activity activity, int rowHeight, int columnWidth) : base(activity)
        {
            _rowHeight = rowHeight;
            _columnWidth = columnWidth;
            RefreshItems();
        }

        public override BookshelfItem this[int position] { get { lock (_items) return _items[position]; } }

        public override int Count { get { lock (_items) return _items.Count; } }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            CellHolder holder;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.shelf_tile, parent, false);
                holder = CreateCellHolder(view);
                view.SetTag(Resource.Id.shelf_element_cover, holder);
            }
            else
            {
                holder = (CellHolder)view.GetTag(Resource.Id.shelf_element_cover);
            }

            if (_rowHeight > 0)
                view.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, _rowHeight);
            if (_columnWidth > 0)
                holder.Cover.LayoutParameters = new RelativeLayout.LayoutParams(_columnWidth, ViewGroup.LayoutParams.WrapContent);

            var info = holder.Container.GetTag(Resource.Layout.shelf_tile) as PositionHolder ?? new PositionHolder();
            info.Position = position;
            holder.Update(Activity, this[position]);
            foreach (var tapped in new View[] { holder.Container, holder.Cover, holder.CollectionCover, holder.Remove, holder.Picked, holder.MarkAsRead, holder.UserRating })
                tapped.SetTag(Resource.Layout.shelf_tile, info);
            return view;
        }

        private CellHolder CreateCellHolder(View view)
        {
            var container = view.FindViewById<RelativeLayout>(Resource.Id.shelf_list_item_cell1) ?? (RelativeLayout)view;
            var holder = new CellHolder(this)
            {
                Container = container,
                Cover = container.FindViewById<ImageView>(Resource.Id.shelf_element_cover),
                Remove = container.FindViewById<ImageView>(Resource.Id.shelf_element_remove),
                Edit = container.FindViewById<ImageView>(Resource.Id.shelf_element_edit),
                Title = container.FindViewById<CustomTextView>(Resource.Id.shelf_element_title),
                FragmentSash = container.FindViewById<View>(Resource.Id.shelf_element_book_fragment_bar),
                FragmentSashCaption = container.FindViewById<TextView>(Resource.Id.shelf_element_book_fragment_bar_text),
                StatusIcon = container.FindViewById<ImageView>(Resource.Id.shelf_element_status),
                CollectionCover = container.FindViewById<View>(Resource.Id.shelf_element_collection_container),
                Count = container.FindViewById<TextView>(Resource.Id.shelf_element_count),
                Picked = container.FindViewById<ImageButton>(Resource.Id.shelf_element_picked),
                CollectionTop = container.FindViewById<ImageView>(Resource.Id.shelf_element_collection_top),
                ActionIcon = container.FindViewById<ImageView>(Resource.Id.shelf_element_actionicon),
                DownloadProgress = container.FindViewById<DonutProgress>(Resource.Id.shelf_element_download_progress),
                ReadingProgressBar = container.FindViewById<ProgressBar>(Resource.Id.shelf_element_reading_progress),
                MarkAsRead = container.FindViewById<ImageView>(Resource.Id.shelf_element_mark_as_read),
                UserRating = container.FindViewById<ImageView>(Resource.Id.shelf_element_user_rating)
            };
            holder.CollectionCover.Clickable = true;
            holder.Container.Click += (sender, e) => Tap(sender, ViewModel.TouchCover);
            holder.Cover.Click += (sender, e) => Tap(sender, ViewModel.TouchCover);
            holder.CollectionCover.Click += (sender, e) => Tap(sender, ViewModel.TouchCover);
            holder.Picked.Click += (sender, e) => Tap(sender, ViewModel.TogglePickingSelection);
            holder.Remove.Click += (sender, e) => Tap(sender, item =>
            {
                // A manually added book leaves the shelf at once; every other item goes through the remove dialog.
                if (item is BookBookshelfItem book && book.IsManual)
                    ViewModel.RemoveFromShelf(book.Id, true);
                else
                    ViewModel.ShowRemoveDialog(item);
            });
            holder.MarkAsRead.Click += (sender, e) => Tap(sender, item =>
            {
                if (item is BookBookshelfItem book)
                    ViewModel.MarkAsRead(book.Id, book.CoverUrl, book.IsLocal);
            });
            holder.UserRating.Click += (sender, e) => Tap(sender, item =>
            {
                if (item is BookBookshelfItem book)
                    ViewModel.ShowUserRatingDialog(book.Id, book.CoverUrl, book.UserRating);
            });
            return holder;
        }

        /// <summary>The tapped tile's item goes to the action; a view with no position tag is ignored.</summary>
        private void Tap(object sender, Action<BookshelfItem> action)
        {
            if ((sender as View)?.GetTag(Resource.Layout.shelf_tile) is PositionHolder info && info.Position < Count)
                action(this[info.Position]);
        }

        private void RefreshItems()
        {
            // As the list adapter does: the items are taken and the grid told on the UI thread.
            Activity?.RunOnUiThread(() =>
            {
                lock (_items)
                {
                    _items.Clear();
                    _items.AddRange(ViewModel.Items.ToList());
                }

                try
                {
                    NotifyDataSetChanged();
                }
                catch (Exception e)
                {
                    Log.Verbose(this, e.Message + Environment.NewLine + e.StackTrace);
                }
            });
        }

        protected override void OnViewModelPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(ViewModel.Items))
                RefreshItems();
        }
    }
}
