/*
 * Adapts a list of genre entries to an Android list view by keeping a full list and a filtered
 * subset of it, and Count, the indexer and GetView read only the subset. SetList clears both
 * lists, copies the given genres and applies an empty filter so every genre shows.
 * FilterUsingPattern rebuilds the subset from the full list and then notifies the view. Reads and
 * rebuilds of the subset are serialized on that list object's lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Android.Util;
using Android.Support.V4.Util;

using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Helpers;
using View = global::Android.Views.View;

namespace Ralmetra.Android.Eink.Adapters.Catalogue
{
    public class GenreListAdapter : BaseAdapter<GenreCountData>
    {
        public const int FreeCategoryId = -10;

        /// <summary>
        /// Full source list; SetList replaces it with a copy of the caller's list, so later changes
        /// to the caller's list do not show here.
        /// </summary>
        protected List<GenreCountData> _items;

        /// <summary>
        /// Subset currently shown; it is only cleared and refilled, never replaced after
        /// construction, which is what lets it serve as the lock object.
        /// </summary>
        protected List<GenreCountData> _filteredItems;

        /// <summary>
        /// Held weakly so the adapter does not keep the activity alive; GetView can inflate rows
        /// only while the activity still exists.
        /// </summary>
        protected WeakReference<Activity> _context;

        public override GenreCountData this[int position]
        {
            get {
                lock (_filteredItems)
                {
                    return _filteredItems[position];
                }
            }
        }

        public override int Count
        {
            get {
                // Null only after the JNI handle constructor, which sets no fields; the adapter
                // then reports no rows.
                if (_filteredItems == null)
                    return 0;
                lock (_filteredItems)
                {
                    return _filteredItems.Count;
                }
            }
        }

        public GenreCountData GetItem(int position)
        {
            lock (_filteredItems)
            {
                return _filteredItems[position];
            }
        }

        public GenreListAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public GenreListAdapter(Activity context)
        {
            this._items = new List<GenreCountData>();
            this._filteredItems = new List<GenreCountData>();
            this._context = new WeakReference<Activity>(context);
        }

        /// <summary>
        /// The row position is the id, so ids shift whenever the filter changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            ViewHolder holder = null;

            // No recycled row: inflate one and cache its text view in a holder stored as a view
            // tag, so later reuse of this row skips FindViewById.
            if (view == null)
            {
                Activity context = null;

                if (_context.TryGetTarget(out context))
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_category, parent, false);

                    holder = new ViewHolder();

                    holder.Category = view.FindViewById<CustomTextView>(Resource.Id.textview_category);

                    view.SetTag(2130903125, holder);
                }
            }
            else
            {
                // Recycled row: reuse the holder attached under the same tag key when it was
                // inflated.
                holder = (ViewHolder)convertView.GetTag(2130903125);
            }
            lock (_filteredItems)
            {
                holder.Category.Text = _filteredItems[position].GenreName;
            }
            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because SetTag stores Java objects.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public CustomTextView Category { get; set; }
        }

        public void SetList(List<GenreCountData> genres)
        {
            this.ClearData();

            if (genres != null)
            {
                _items = genres.ToList();
                // An empty pattern matches every item, so this fills the subset with all genres
                // and notifies the view.
                FilterUsingPattern("");
            }
        }

        private void ClearData()
        {
            this._items.Clear();
            lock (_filteredItems)
            {
                this._filteredItems.Clear();
            }
            // Invalidated tells the view the old data is gone entirely rather than just changed.
            this.NotifyDataSetInvalidated();
        }

        public void FilterUsingPattern(String searchPattern = "")
        {
            lock (_filteredItems)
            {
                _filteredItems.Clear();

                // A genre matches when its lower-cased name contains the pattern exactly as
                // passed, or when the pattern is empty; e.g. "ro" matches "Romance" because it is
                // lowered to "romance", while "Ro" matches no name.
                _items.Where(g => g.GenreName.ToLower().Contains(searchPattern) || String.IsNullOrEmpty(searchPattern)).ToList().ForEach(item =>
                {
                    _filteredItems.Add(item);
                });
            }
            try
            {
                // Runs after the lock is released; any exception from the notification is
                // swallowed.
                this.NotifyDataSetChanged();
            }
            catch (Exception)
            {
                //temporary fix for ArgumentOutOfRangeException
            }
        }
    }
}
