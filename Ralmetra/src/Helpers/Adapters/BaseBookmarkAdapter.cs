/*
 * Base list adapter for user items tied to a document, such as bookmarks and quotes, shown in
 * list_row_bookmarks rows. Items are wrapped in BookmarkItem Java objects and kept in _items.
 * SetItems, ClearItems or a subclass replace that list, then raise NotifyDataSetChanged and
 * ItemsCountChanged. GetView fills the shared fields and leaves the item's main text to the
 * subclass's UpdateControls. The row's go-to and delete buttons report their item through the
 * GotoBookmark and DeleteBookmark events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Db.UserItems;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public abstract class BaseBookmarkAdapter<T> : CustomBaseAdapter<BaseBookmarkAdapter<T>.BookmarkItem<T>, Activity> where T : IDocumentLinkedItem
    {
        /// <summary>
        /// Wraps an item in a Java object so that GetItem can hand it to Android.
        /// </summary>
        public class BookmarkItem<TItem> : Java.Lang.Object
        {
            public TItem Item { get; set; }
        }

        protected class ViewHolder : Java.Lang.Object
        {
            public ImageView Icon { get; set; }
            public CustomTextView Content { get; set; }
            public CustomTextView Date { get; set; }
            public CustomTextView BookTitle { get; set; }
            public ImageButton DeleteButton { get; set; }
            public ImageButton GotoButton { get; set; }
        }

        /// <summary>
        /// Tag value on each row button that names the item that button acts on.
        /// </summary>
        private class ButtonViewHolder : Java.Lang.Object
        {
            public T Item { get; set; }
        }

        /// <summary>
        /// Protected so subclasses can refill it directly; they then raise the same two
        /// notifications themselves.
        /// </summary>
        protected readonly List<BookmarkItem<T>> _items = new List<BookmarkItem<T>>();
        private bool _showBookTitle;
        private int _iconResId;

        internal BaseBookmarkAdapter(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// showBookTitle decides whether rows show the document title; iconResId is the drawable
        /// drawn in every row.
        /// </summary>
        internal BaseBookmarkAdapter(Activity context, bool showBookTitle, int iconResId)
            : base(context)
        {
            _context = new WeakReference<Activity>(context);
            _showBookTitle = showBookTitle;
            _iconResId = iconResId;
        }

        public override BookmarkItem<T> this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _items[position];
        }

        public override long GetItemId(int position)
        {
            // The position is the id, so ids change whenever the list is refilled.
            return position;
        }

        /// <summary>
        /// One row of list_row_bookmarks per item: the adapter's icon, the item's text (UpdateControls), its
        /// creation date and, when asked for, the book's title; the go-to and delete buttons carry the item for their
        /// clicks. A recycled row keeps its holder and buttons.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var holder = view?.Tag as ViewHolder;
            if (holder == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_row_bookmarks, parent, false);
                holder = new ViewHolder
                {
                    Icon = view.FindViewById<ImageView>(Resource.Id.Icon),
                    Content = view.FindViewById<CustomTextView>(Resource.Id.Content),
                    Date = view.FindViewById<CustomTextView>(Resource.Id.Date),
                    BookTitle = view.FindViewById<CustomTextView>(Resource.Id.BookTitle),
                    DeleteButton = view.FindViewById<ImageButton>(Resource.Id.DeleteButton),
                    GotoButton = view.FindViewById<ImageButton>(Resource.Id.GotoButton),
                };
                // Handlers are attached only when a holder is created, so a recycled row never
                // gains a second subscription; the item reaches them through the button tags set
                // below.
                holder.GotoButton.Click += GotoButton_Click;
                holder.DeleteButton.Click += DeleteButton_Click;
                view.Tag = holder;
            }

            var item = _items[position].Item;
            holder.Icon.SetImageResource(_iconResId);
            // "g" is the general short date and time pattern of the current culture.
            holder.Date.Text = item.CreationDate.ToString("g");
            holder.BookTitle.Visibility = _showBookTitle ? ViewStates.Visible : ViewStates.Gone;
            holder.BookTitle.Text = item.DocTitle;
            // Day or night colour from the viewer mode, picked again on each bind.
            holder.Content.SetTextColor(DailyTextColor);
            // Fresh tags on each bind make a recycled row's buttons act on the item now shown, not
            // on the one shown before.
            holder.GotoButton.SetTag(Resource.Layout.list_row_bookmarks, new ButtonViewHolder { Item = item });
            holder.DeleteButton.SetTag(Resource.Layout.list_row_bookmarks, new ButtonViewHolder { Item = item });
            UpdateControls(holder, item);
            return view;
        }

        private void GotoButton_Click(object sender, EventArgs e)
        {
            var imageButton = sender as ImageButton;
            if (imageButton != null)
            {
                // Reads back the item this button was last bound to; the event is raised only when
                // it has listeners.
                var holder = (ButtonViewHolder)imageButton.GetTag(Resource.Layout.list_row_bookmarks);

                if (GotoBookmark != null)
                {
                    GotoBookmark(holder.Item);
                }
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            var imageButton = sender as ImageButton;
            if (imageButton != null)
            {
                var holder = (ButtonViewHolder)imageButton.GetTag(Resource.Layout.list_row_bookmarks);

                if (DeleteBookmark != null)
                {
                    DeleteBookmark(holder.Item);
                }
            }
        }

        public event Action<T> GotoBookmark;

        public event Action<T> DeleteBookmark;



        /// <summary>
        /// Empties the list and reports a count of 0.
        /// </summary>
        public void ClearItems()
        {
            _items.Clear();
            NotifyDataSetChanged();
            NotifyItemsCountChanged(0);
        }

        public void SetItems(IEnumerable<T> data)
        {
            // A null data set leaves the list empty; both notifications still fire, the count
            // event with 0.
            _items.Clear();

            if (data != null)
            {
                var list = new List<BookmarkItem<T>>();

                foreach (var item in data)
                {
                    list.Add(new BookmarkItem<T>
                    {
                        Item = item
                    });
                }

                _items.AddRange(list);
            }

            NotifyDataSetChanged();
            NotifyItemsCountChanged(_items.Count);
        }

        /// <summary>
        /// Subclasses set the row's main text here; it runs last in GetView, after the shared
        /// fields.
        /// </summary>
        protected abstract void UpdateControls(ViewHolder holder, T item);

        public event Action<int> ItemsCountChanged;

        /// <summary>
        /// Raises ItemsCountChanged with the given count when it has listeners.
        /// </summary>
        protected void NotifyItemsCountChanged(int count)
        {
            if (ItemsCountChanged != null)
            {
                ItemsCountChanged(count);
            }
        }
    }
}
