/*
 * Feeds a grid of shelf items. Rows are built from the helper_shelf_row layout with a ViewHolder
 * stored as a tag, covers are loaded with Picasso, and edit mode shows each row's close image. The
 * activity is held weakly, and any work that needs it is skipped once it has been collected.
 * AddItem and SetList keep the list free of equal items through List.Contains. Cover and close
 * taps are mapped back to a position by walking up to the enclosing GridView, then raise
 * CoverClick or CloseClick with the item at that position.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

using Java.Lang;

using Ralmetra.Model.Shelf;

using Square.Picasso;

using Bitmap = Android.Graphics.Bitmap;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public class ShelfAdapter : BaseShelfAdapter<ShelfItem>
    {
        /// <summary>
        /// Weak so that the adapter does not keep the activity alive after it is destroyed.
        /// </summary>
        protected WeakReference<Activity> _activity;
        protected bool _editMode;
        protected List<ShelfItem> _items;

        public ShelfAdapter (Activity context)
        {
            _activity = new WeakReference<Activity> (context);
            _items = new List<ShelfItem> ();
        }

        /// <summary>
        /// The position doubles as the id, so ids shift whenever items are inserted or removed.
        /// </summary>
        public override long GetItemId (int position)
        {
            return position;
        }

        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            ViewHolder holder = null;
            if(view == null)
            {
                // The row is a new LinearLayout with the layout inflated into it as a child.
                UseActivity(activity =>
                    {
                        view = new LinearLayout(activity);
                        activity.LayoutInflater.Inflate (Resource.Layout.helper_shelf_row, (ViewGroup)view, true);
                    });

                holder = new ViewHolder ();
                holder.Cover = view.FindViewById<ImageView> (Resource.Id.cover);
                holder.Close = view.FindViewById<ImageView> (Resource.Id.close);
                holder.Title = view.FindViewById<TextView> (Resource.Id.title);
                holder.FragmentSash = view.FindViewById<ImageView> (Resource.Id.fragment_sash);
                holder.StatusIcon = view.FindViewById<ImageView> (Resource.Id.status_icon);

				// Handlers exist only on touch screens and are attached when a row is created, so
				// a recycled row keeps its handlers and never gets a second set.
				if(Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
                {
                    holder.Cover.Click += new EventHandler (BookCoverClick);
                    holder.Close.Click += new EventHandler (CloseImageClickAction);
                }

                // Stored under the layout resource id; the recycled branch reads it back with the
                // same key.
                view.SetTag (Resource.Layout.helper_shelf_row, holder);
            }
            else
                holder = (ViewHolder)convertView.GetTag (Resource.Layout.helper_shelf_row);

            ShelfItem item = _items[position];
            UseActivity(activity =>
                {
                    // Rgb565 uses two bytes per pixel instead of four, Fit scales the image to the
                    // cover view's size, and the placeholder shows until the image arrives.
                    Picasso.With(activity)
                        .Load(item.CoverUrl)
                        .Config (Bitmap.Config.Rgb565)
                        .Placeholder(Resource.Drawable.cover_placeholder)
                        .Fit()
                        .Into (holder.Cover);
                });


            holder.Update (item);
            // Close images show only in edit mode; the EditMode setter refreshes the grid so every
            // visible row picks up the change.
            holder.Close.Visibility = _editMode ? ViewStates.Visible : ViewStates.Gone; //visiblity

            return view;
        }

        public void AddItem (ShelfItem item)
        {
            lock (_items)
            {
                // An item equal to one already present is ignored, and no change notification is
                // sent.
                if (_items.Contains (item) == false)
                {
                    _items.Add (item);
                    base.NotifyDataSetChanged();
                }
            }
        }

        private object _setListLock = new object();

        public void SetList (List<ShelfItem> list)
        {
            // A null list empties the adapter.
            if (list == null)
            {
                lock (_items)
                {
                    _items.Clear ();
                }
                this.NotifyDataSetChanged ();
                return;
            }

            lock (_setListLock)
            {
                // Copies the caller's list so later changes to it do not affect this update.
                List<ShelfItem> items = new List<ShelfItem> (list);

                //remove items which are not present in list
                _items.RemoveAll (x => items.Contains (x) == false);
                base.NotifyDataSetChanged ();

                lock (_items)
                {
                    // Each missing item is inserted at its index in the new list, and items
                    // already present are not moved. With current [A,B,C] and new [B,D,C], A is
                    // removed to give [B,C], then D goes in at index 1, giving [B,D,C]. With
                    // current [C,B] and new [B,C], nothing changes and the order stays [C,B].
                    for (int i = 0; i < items.Count; ++i)
                    {
                        if (_items.Contains (items [i]) == false)
                        {
                            _items.Insert (i, items [i]);
                            base.NotifyDataSetChanged ();
                        }
                    }
                }
            }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override ShelfItem this[int position]
        {
            get { return _items[position]; }
        }

        private void FireEvent (object sender, Action<ShelfItem> action)
        {
            View v = sender as View;
            // Climbs from the tapped view until its parent is a GridView, so v ends as the grid's
            // direct child row.
            while (v.Parent != null && v.Parent is GridView == false)
                v = v.Parent as View;

            GridView grid = v.Parent as GridView;
            // Without a GridView above the view, the tap is ignored.
            if (grid != null)
            {
                int position = grid.GetPositionForView (v);
                ShelfItem item = _items[position];
                if (item != null)
                    action.Invoke (item);
            }
        }

        private void BookCoverClick (object sender, EventArgs e)
        {
            FireEvent (sender,
                item => {
                    if (this.CoverClick != null)
                        this.CoverClick (sender, new CoverClickEventArgs (item));
                });
        }

        private void CloseImageClickAction (object sender, EventArgs e)
        {
            FireEvent (sender,
                item => {
                    if (this.CloseClick != null)
                        this.CloseClick (sender, new CloseClickEventArgs (item));
                }
            );
        }

        private void UseActivity(Action<Activity> action)
        {
            Activity activity;
            if (_activity.TryGetTarget(out activity))
            {
                action (activity);
            }
        }

        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                // A NullReferenceException thrown by the change notification is swallowed, and the
                // new flag is kept either way.
                try
                {
                    base.NotifyDataSetChanged();
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        public event EventHandler<CloseClickEventArgs> CloseClick;
        public event EventHandler<CoverClickEventArgs> CoverClick;

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored as a view tag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public ImageView Cover { get; set; }
            public ImageView Close { get; set; }
            public TextView Title { get; set; }
            public ImageView FragmentSash { get; set; }
            public ImageView StatusIcon { get; set; }

            /// <summary>
            /// Disposes the wrappers of the held views and clears the references.
            /// </summary>
            protected override void Dispose (bool disposing)
            {
                base.Dispose (disposing);
                
                if (Title != null)
                    Title.Dispose ();
                if (Cover != null)
                    Cover.Dispose ();
                if (Close != null)
                    Close.Dispose ();
                if (FragmentSash != null)
                    FragmentSash.Dispose ();
                if (StatusIcon != null)
                    StatusIcon.Dispose ();

                Title = null;
                Cover = null;
                Close = null;
                FragmentSash = null;
                StatusIcon = null;
            }

            public void Update (ShelfItem item)
            {
                // Shows the download image while downloading and the downloaded image otherwise;
                // the icon is hidden once the item is downloaded.
                if (item.DownloadInProgress)
                    StatusIcon.SetImageResource (Resource.Drawable.download);
                else
                    StatusIcon.SetImageResource (Resource.Drawable.downloaded);

                StatusIcon.Visibility = item.IsDownloaded ? ViewStates.Gone : ViewStates.Visible;
                FragmentSash.Visibility = item.IsSample ? ViewStates.Visible : ViewStates.Gone;

                // The title text is shown only when the item has no cover image.
                if (item.HasCover)
                {
                    Title.Visibility = ViewStates.Gone;
                }
                else
                {
                    Title.Visibility = ViewStates.Visible;
                    Title.Text = item.Title;
                }
            }
        }
    }
}
