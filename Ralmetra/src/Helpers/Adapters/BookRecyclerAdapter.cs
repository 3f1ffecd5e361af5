/*
 * Binds a list of bookshelf items to RecyclerView rows that show a cover image, a fallback title
 * and a reading-progress bar, and publishes row taps as an observable stream. UpdateItems replaces
 * the list and triggers a full rebind. OnCreateViewHolder inflates a tablet or phone layout, and
 * OnBindViewHolder attaches a click listener, fills the ViewHolder and optionally slides the row
 * in. The ViewHolder picks the cover source from a local file, a remote URL or none. Phone rows
 * load the cover through Picasso directly, and tablet rows load it through a background Rx
 * pipeline. SetIsTablet should be called before rows are created, because inflation reads the flag
 * once per holder while image loading reads it on every bind.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Square.Picasso;
using Ralmetra.Activities;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Linq;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.UI;
using Android.Graphics;
using Android.Runtime;
using System.Reactive.Disposables;
using System.IO;
using Android.Animation;
using Ralmetra.Extensions;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync.Content;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters 
{ 
    public class BookRecyclerAdapter : RecyclerView.Adapter, IUIMessageBox
    {
        /// <summary>
        /// Holds the application context weakly. UseContext runs its action only while that context
        /// is still alive; otherwise cover loading is skipped with no error.
        /// </summary>
        private readonly WeakReference<Context> _context;
        private List<BookBookshelfItem> _items = new List<BookBookshelfItem>();
        /// <summary>
        /// Shared by all click listeners, so subscribers of ItemClickStream receive the item each
        /// row captured at bind time. AsObservable hides the subject, so callers cannot push items
        /// into it.
        /// </summary>
        private readonly ISubject<BookBookshelfItem> _itemClickSubject = new Subject<BookBookshelfItem>();
        /// <summary>
        /// Position of the last bound row, compared with the next bound position to tell whether
        /// the list is moving down or up.
        /// </summary>
        private int _previousPosition;
        private bool _itemAnimationEnabled;
        private bool _itemIsTablet;

        public IObservable<BookBookshelfItem> ItemClickStream => _itemClickSubject.AsObservable();

        public BookRecyclerAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public BookRecyclerAdapter(BaseActivity context)
        {
            // Stores the application context rather than the activity, so the reference does not
            // tie the adapter to one activity instance.
            _context = new WeakReference<Context>(((Context)context).ApplicationContext);
        }

        public void UpdateItems(IEnumerable<BookBookshelfItem> items)
        {
            // Copies the sequence into a new list, so later changes to the source collection do
            // not reach the adapter until the next call.
            _items = items.ToList();
            NotifyDataSetChanged();
        }

        public void ItemSlideAnimationEnabled(bool enabled)
        {
            _itemAnimationEnabled = enabled;
        }

        public void SetIsTablet(bool isTablet)
        {
            _itemIsTablet = isTablet;
        }

        #region RecyclerView.IAdapter implementation

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items[position];

            var viewHolder = (ViewHolder)holder;
            // A fresh listener is created on every bind, so a recycled row reports the item it
            // shows now, not the one it showed before.
            viewHolder.ItemView.SetOnClickListener(new ItemOnClickListener(this, item));
            viewHolder.BindToModel(item);

            if (_itemAnimationEnabled)
            {
                // Example: the previous position is 4 and the current one is 5, so goesDown is
                // true and the row starts 100 px below and slides up. Binding 3 after 4 starts the
                // row 100 px above instead.
                SlidingAnimation(viewHolder, position > _previousPosition);
            }
            // Updated even when animation is off, so enabling animation later compares against the
            // real last position.
            _previousPosition = position;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The layout is chosen from the tablet flag at creation time, and holders created
            // earlier keep the layout they were inflated with.
            return new ViewHolder((LayoutInflater.From(parent.Context)).Inflate(
                        _itemIsTablet ? Resource.Layout.RecyclerViewItem_Book : Resource.Layout.RecyclerViewItem_Book_Phone, parent, false),
                    this);
        }

        public override int ItemCount => _items.Count;

        public override long GetItemId(int position)
        {
            return _items[position].Id;
        }

        #endregion

        private void UseContext(Action<Context> action)
        {
            Context context;
            if (_context.TryGetTarget(out context))
            {
                action(context);
            }
        }

        private void OnItemClicked(BookBookshelfItem item)
        {
            _itemClickSubject.OnNext(item);
        }

        public event Action<string> OnShowOpenBookError;

        /// <summary>
        /// Forwards the message to OnShowOpenBookError subscribers. With no subscriber attached,
        /// the message is dropped.
        /// </summary>
        public void ShowMessage(string m)
        {
            OnShowOpenBookError?.Invoke(m);
        }

        /// <summary>
        /// Returns false without prompting.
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

        private static void SlidingAnimation(ViewHolder holder, bool goesDown)
        {
            // Animates translationY from +100 or -100 to 0 over 500 ms, with the sign taken from
            // goesDown.
            var animYTg = ObjectAnimator.OfFloat(holder.ItemView, "translationY", goesDown? 100 : -100, 0);
            animYTg.SetDuration(500);
            animYTg.Start();
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// Serializes BindToModel so that two binds on the same holder cannot interleave their
            /// view updates.
            /// </summary>
            private readonly object _bindLock = new object();
            private readonly BookRecyclerAdapter _adapter;
            private readonly IScheduleProvider _scheduleProvider;
            /// <summary>
            /// Holds the current tablet cover load. Assigning a new load disposes the previous one,
            /// so a recycled holder drops a stale bitmap instead of showing it.
            /// </summary>
            private readonly SerialDisposable _imageLoadSubscription = new SerialDisposable();

            public ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            /// <summary>
            /// Resolved from the container on every access rather than cached.
            /// </summary>
            private Ralmetra.Mobile.Common.Download.ICoverFileDownloadService CoverFileDownloadService => Ralmetra.Mobile.IoC.IoCContainer.Instance.Resolve<Ralmetra.Mobile.Common.Download.ICoverFileDownloadService>();

            public ViewHolder(View itemView, BookRecyclerAdapter adapter)
                : base(itemView)
            {
                _adapter = adapter;
                Cover = itemView.FindViewById<ImageView>(Resource.Id.itemBookImage);
                Title = itemView.FindViewById<TextView>(Resource.Id.itemBookListItemCollection2Title);
                ReadingProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.reading_progress_bar);
                _scheduleProvider = Ralmetra.Mobile.IoC.IoCContainer.Instance.Resolve<IScheduleProvider>();
            }

            private ImageView Cover { get; }
            private TextView Title { get; }
            private ProgressBar ReadingProgressBar { get; }

            public void BindToModel(BookBookshelfItem model)
            {
                lock (_bindLock)
                {
                    string coverUrl = null;
                    var showNoImage = false;

                    // The cover source is an existing local file first, then the remote URL, then
                    // none. In the remote case a download to the local path is also queued, so
                    // later binds find the file. Example: a local path that is set but missing,
                    // plus a remote URL, gives the remote URL and a queued download.
                    if (model.HasCoverUrl)
                    {
                        if (File.Exists(model.CoverUrl))
                        {
                            coverUrl = $"file://{model.CoverUrl}";
                        }
                        else if (model.HasRemoteCoverUrl)
                        {
                            coverUrl = model.RemoteCoverUrl;
                            CoverFileDownloadService.Enqueue(model.RemoteCoverUrl, model.CoverUrl);
                        }
                        else
                        {
                            showNoImage = true;
                        }
                    }
                    else if (model.HasRemoteCoverUrl)
                    {
                        // With only a remote URL, nothing is queued because there is no local path
                        // to write to.
                        coverUrl = model.RemoteCoverUrl;
                    }
                    else
                    {
                        showNoImage = true;
                    }

                    // Loading goes through the weak context, so if that context has been
                    // collected, neither the cover nor the placeholder is set by these loaders.
                    _adapter.UseContext(context =>
                    {
                        if (_adapter._itemIsTablet)
                        {
                            LoadImageForTabletLayout(coverUrl, context);
                        }
                        else
                        {
                            LoadImageForPhoneLayout(coverUrl, context);
                        }
                    });

                    // The title text stands in for a missing cover. It is hidden whenever any
                    // cover source exists, even before the image has loaded.
                    if (!showNoImage)
                    {
                        Title.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        Title.Visibility = ViewStates.Visible;
                        Title.Text = model.Title;
                    }

                    // A book marked read shows a full bar. Visibility depends only on
                    // ReadingProgress, though, so a read book with ReadingProgress 0 keeps its bar
                    // hidden.
                    ReadingProgressBar.Progress = model.MarkedAsRead ? 100 : model.ReadingProgress;
                    ReadingProgressBar.Visibility = (model.ReadingProgress > 0 && model.CanProgressBeShown)? ViewStates.Visible : ViewStates.Gone;
                    ReadingProgressBar.SetReadingProgressBarColor(model.MarkedAsRead);
                }
            }

            private void LoadImageForPhoneLayout(string coverUrl, Context context)
            {
                Picasso.With(context)
                            .Load(coverUrl)
                            .Placeholder(Resource.Drawable.noSingleBookCover)
                            .Into(Cover);
            }

            private void LoadImageForTabletLayout(string coverUrl, Context context)
            {
                // Shows the placeholder first, so a recycled row does not display the previous
                // book's cover while the new one loads.
                Cover.SetImageResource(Resource.Drawable.noSingleBookCover);

                _imageLoadSubscription.Disposable =
                    Observable.Create<Bitmap>(obs =>
                        {
                            try
                            {
                                // Get blocks until the bitmap is fetched. For that reason the
                                // pipeline subscribes on the task pool and observes on the UI
                                // scheduler before touching the view.
                                var bitmap = Picasso.With(context)
                                    .Load(coverUrl).Get();
                                obs.OnNext(bitmap);
                                obs.OnCompleted();
                            }
                            catch (System.Exception ex)
                            {
                                obs.OnError(ex);
                            }
                            // Returning Disposable.Empty means disposing the subscription does not
                            // stop the fetch; it only stops the result from being delivered.
                            return Disposable.Empty;
                        })
                        .SubscribeOn(_scheduleProvider.TaskPool)
                        .ObserveOn(_scheduleProvider.UiScheduler)
                        .Subscribe(UpdateImage, e =>
                        {
                            Ralmetra.Mobile.IoC.IoCContainer.Instance.Resolve<Ralmetra.Core.AudioPlayer.Services.ILogService>().Warning(nameof(BindToModel), $"error loading bitmap {e}");
                            // On failure, the error is logged under BindToModel's name and the
                            // placeholder is restored.
                            Cover.SetImageResource(Resource.Drawable.noSingleBookCover);
                        });
            }

            private void UpdateImage(Bitmap cover)
            {
                if (cover == null)
                {
                    return;
                }
                // Example: an image 300 wide by 500 high gives 500 > 450, so it is stretched with
                // FitXy. An image 300 by 400 keeps whatever scale type the view already has.
                if (cover.Height > (int) (cover.Width*1.5))
                {
                    Cover.SetScaleType(ImageView.ScaleType.FitXy);
                }
                Cover.SetImageBitmap(cover);
            }
        }

        private class ItemOnClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly BookRecyclerAdapter _adapter;
            private readonly BookBookshelfItem _item;

            public ItemOnClickListener(BookRecyclerAdapter adapter, BookBookshelfItem item)
            {
                _adapter = adapter;
                _item = item;
            }

            public ItemOnClickListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

            public void OnClick(View v)
            {
                // Emits the item captured at construction through the adapter's click subject.
                _adapter.OnItemClicked(_item);
            }
        }
    }
}
