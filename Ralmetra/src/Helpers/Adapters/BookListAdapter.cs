/*
 * Shows one ShelfItem per row as a cover image loaded by Picasso, and shows the title only when
 * the item has no cover. Items live in _items guarded by _itemsLock: SetList refills the list
 * under the lock, and the indexer, Count and GetView read it under the same lock. The adapter
 * holds the application context weakly, so inflating and image loading are skipped once that
 * context is gone. As an IUIMessageBox it forwards ShowMessage text to OnShowOpenBookError.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Java.Lang;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using Ralmetra.Model.Shelf;
using Ralmetra.Reader.Sync.Content;
using Java.IO;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Activities;
using Square.Picasso;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public partial class BookListAdapter : BaseAdapter<ShelfItem>, IUIMessageBox
    {
        /// <summary>
        /// Holds the application context rather than the activity, so the adapter does not keep the
        /// activity alive.
        /// </summary>
        private WeakReference<Context> _context;

        public event Action<string> OnShowOpenBookError;

        /// <summary>
        /// The list is never reassigned; SetList clears and refills this same instance.
        /// </summary>
        private List<ShelfItem> _items = new List<ShelfItem>();
        private object _itemsLock = new object();

        public override ShelfItem this[int position]
        {
            get
            {
                lock (_itemsLock)
                {
                    // A position outside 0 to Count - 1 throws ArgumentOutOfRangeException.
                    return _items[position];
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (_itemsLock)
                {
                    return _items != null ? _items.Count : 0;
                }
            }
        }

        public BookListAdapter(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public BookListAdapter(BaseActivity context)
        {
            _context = new WeakReference<Context>(context.ApplicationContext);
        }

        public override long GetItemId(int position)
        {
            // Ids are plain positions, so they do not follow an item after SetList changes the
            // order.
            return position;
        }

        private void UseContext(Action<Context> action)
        {
            Context context = null;
            // If the context has been collected, the action is skipped without notice.
            if (_context.TryGetTarget(out context))
            {
                action(context);
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (view == null)
            {
                UseContext((context) =>
                {
                    // A new row inflates the layout once and caches its cover and title views in a
                    // ViewHolder for later reuse.
                    var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                    view = inflater.Inflate(Resource.Layout.book_list_item, parent, false);
                    holder = new ViewHolder();
                    holder.Cover = view.FindViewById<ImageView>(Resource.Id.book_list_item_cover);
                    holder.Title = view.FindViewById<TextView>(Resource.Id.book_list_item_title);

                    // The layout id serves as the tag key, and the reuse branch must read the tag
                    // with the same key.
                    view.SetTag(Resource.Layout.book_list_item, holder);
                });
            }
            else
            {
                holder = (ViewHolder)convertView.GetTag(Resource.Layout.book_list_item);
                // Clears the recycled cover so the previous row's image does not show while the
                // new one loads.
                holder.Cover.SetImageDrawable(null);
            }

            lock (_itemsLock)
            {
                // The item is read under the lock, so a SetList on another thread cannot change
                // the list during this lookup.
                var item = _items[position];

                UseContext((context) =>
                {
                    try
                    {
                        // Rgb565 uses 2 bytes per pixel instead of 4, Fit scales the image to the
                        // view's size, and the placeholder shows until loading finishes.
                        Picasso.With(context)
                            .Load(item.CoverUrl)
                            .Config(Bitmap.Config.Rgb565)
                            .Placeholder(Resource.Drawable.cover_placeholder)
                            .Fit().Into(holder.Cover);
                    }
                    catch (System.Exception)
                    {
                        // If Picasso throws while setting up the load, the cell falls back to the
                        // placeholder.
                        holder.Cover.SetImageResource(Resource.Drawable.cover_placeholder);
                    }
                });

                // The title text is needed only when there is no cover picture.
                if (item.HasCover)
                {
                    holder.Title.Visibility = ViewStates.Gone;
                }
                else
                {
                    holder.Title.Visibility = ViewStates.Visible;
                    holder.Title.Text = item.Title;
                }
            }

            return view;
        }

		public void SetList(List<ShelfItem> list)
		{
            lock(_itemsLock) {
                // Observers are notified after the clear and again after each added item, so a
                // 3-item list gives 4 notifications; readers on other threads wait on the lock
                // until all items are in.
                _items.Clear();
                NotifyDataSetChanged(); 
                // A null list leaves the adapter empty.
                if(list != null) {
                    foreach(var item in list) {
                        _items.Add(item);
                        NotifyDataSetChanged();
                    }
                }
            }
		}

        public void ShowMessage(string m)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // null it.
            var handler = OnShowOpenBookError;
            if (handler != null)
                handler(m);
        }

        /// <summary>
        /// The list asks nothing before an open starts or stops a download, and picks no content type, as the shelf
        /// fragment's message box does.
        /// </summary>
        public bool AskDownloadStart(VersionInfo ver)
        {
            return false;
        }

        public bool AskDownloadCancel(VersionInfo ver)
        {
            return false;
        }

        public bool SelectContentType(VersionInfo ver, out ContentType type)
        {
            type = default(ContentType);
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            // Drops all subscribers so the disposed adapter holds no references to their handlers.
            OnShowOpenBookError = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored with View.SetTag.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            public ImageView Cover { get; set; }
            public TextView Title { get; set; }
        }
    }
}
