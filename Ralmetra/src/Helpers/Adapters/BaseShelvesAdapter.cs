/*
 * Binds bookshelf items (books, collections and the two "add" entries) into recycled cell holders
 * for an Android adapter. Covers load from local files through Picasso. When a cover file is
 * missing, its remote copy is queued for download. The adapter listens to the view model's
 * property-change stream, marshalled to the UI scheduler, and to the cover-download stream; a
 * finished download asks the view model to refresh items so the cell can be bound again and pick
 * up the file. The host must call SubscribeToStreams and UnsubscribeFromStreams in pairs, and
 * every service is resolved from the IoC container on each access rather than cached.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Daltevan.DownloadManager;
using Java.Lang;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.ViewModels;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync.Content;
using Square.Picasso;
using ImageButton = global::Android.Widget.ImageButton;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Helpers.Adapters
{
    public abstract class BaseShelvesAdapter<T> : BaseAdapter<T>
    {
        /// <summary>
        /// Invoked after every NotifyDataSetChanged, once the base adapter has notified its own
        /// observers. Being a plain field, assigning it replaces any earlier handler.
        /// </summary>
        public EventHandler<EventArgs> AfterNotifyDataSetChanged;

        /// <summary>
        /// Activity supplied at construction and kept for subclasses.
        /// </summary>
        protected Activity Activity;

        #region Injectable

        /// <summary>
        /// Receives each property name from the view model stream, already on the UI scheduler, so
        /// implementations can touch views directly.
        /// </summary>
        protected abstract void OnViewModelPropertyChanged(string propertyName);

        /// <summary>
        /// Resolved from the container on every read, so each access returns whatever instance the
        /// container yields at that moment.
        /// </summary>
        protected IBookshelvesViewModel ViewModel
        {
            get { return IoCContainer.Instance.Resolve<IBookshelvesViewModel>(); }
        }

        protected ICoverFileDownloadService CoverFileDownloadService
        {
            get { return IoCContainer.Instance.Resolve<ICoverFileDownloadService>(); }
        }

        protected IScheduleProvider ScheduleProvider
        {
            get { return IoCContainer.Instance.Resolve<IScheduleProvider>(); }
        }

        protected ISyncManager SyncManager
        {
            get { return IoCContainer.Instance.Resolve<ISyncManager>(); }
        }

        #endregion Injectable

        /// <summary>
        /// Assigning a new Disposable to a SerialDisposable disposes the previous one, so calling
        /// SubscribeToStreams twice replaces the subscriptions instead of stacking them.
        /// </summary>
        private readonly SerialDisposable _viewmodelSubscription = new SerialDisposable();
        private readonly SerialDisposable _coverFileDownloadSubscritpion = new SerialDisposable();

        protected BaseShelvesAdapter(Activity activity)
        {
            Activity = activity;
        }

        public override void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
            if (AfterNotifyDataSetChanged != null)
            {
                AfterNotifyDataSetChanged(this, EventArgs.Empty);
            }
        }

        public void SubscribeToStreams()
        {
            // The property stream is moved to the UI scheduler. The cover stream is not, so
            // OnCoverDownloaded runs on whatever thread the download service emits on.
            _viewmodelSubscription.Disposable = ViewModel.PropertyChangedStream.ObserveOn(ScheduleProvider.UiScheduler).Subscribe(OnViewModelPropertyChanged);
            _coverFileDownloadSubscritpion.Disposable = CoverFileDownloadService.ObserveCoverDownloaded().Subscribe(OnCoverDownloaded);
        }

        public void UnsubscribeFromStreams()
        {
            // Assigning Disposable.Empty disposes the current subscription, and repeating the call
            // has no further effect.
            _viewmodelSubscription.Disposable = System.Reactive.Disposables.Disposable.Empty;
            _coverFileDownloadSubscritpion.Disposable = System.Reactive.Disposables.Disposable.Empty;
        }

        /// <summary>
        /// No refresh is requested while a sync is in progress; the cell then keeps the default
        /// cover until it is bound again for another reason.
        /// </summary>
        void OnCoverDownloaded(CoverFileDownloadItem item)
        {
            if (!SyncManager.InProgress)
            {
                ViewModel.RequestItemsRefresh(false);
            }
        }

        #region Cell holders

        /// <summary>
        /// Derives from Java.Lang.Object so a managed BookshelfItem can be stored wherever Android
        /// expects a Java object.
        /// </summary>
        protected class BookshelfItemWrapper : Java.Lang.Object
        {
            public BookshelfItem Item { get; set; }
        }

        /// <summary>
        /// Caches the view references of one cell; Update rebinds them for each item. Views are
        /// recycled, so each per-type update path sets the visibility of the views it manages
        /// explicitly, which keeps state from the previous item out of the cell.
        /// </summary>
        protected abstract class BaseCellHolder : Java.Lang.Object
        {
            /// <summary>
            /// Passed to Picasso as the request tag, which groups all cover loads started through
            /// this adapter.
            /// </summary>
            private readonly BaseAdapter _adapter;

            protected BaseCellHolder(BaseAdapter adapter)
            {
                _adapter = adapter;
            }

            private string Tag
            {
                get { return GetType().ToString(); }
            }

            ///ROW
            public RelativeLayout Container { get; set; }

            ///CELL
            public ImageView Cover { get; set; }
            public ImageView Remove { get; set; }
            public CustomTextView Title { get; set; }

            public View FragmentSash { get; set; }
            public TextView FragmentSashCaption { get; set; }
            public ImageView StatusIcon { get; set; }

            public View CollectionCover { get; set; }
            public TextView Count { get; set; }
            public ImageButton Picked { get; set; }
            public ImageView CollectionTop { get; set; }
            public ImageView ActionIcon { get; set; }
            public Com.Github.Lzyzsd.Circleprogress.DonutProgress DownloadProgress { get; set; }

            public ProgressBar ReadingProgressBar { get; set; }
            public ImageView MarkAsRead { get; set; }
            public ImageView UserRating { get; set; }
            public ImageView Edit { get; set; }

            /// <summary>
            /// Dimension resource id, turned into pixels in UpdateBookItem and used as the target
            /// cover width.
            /// </summary>
            protected abstract int CoverWidthDimen { get; }

            protected IBookshelvesViewModel ViewModel
            {
                get { return IoCContainer.Instance.Resolve<IBookshelvesViewModel>(); }
            }

            protected ICoverFileDownloadService CoverFileDownloadService
            {
                get { return IoCContainer.Instance.Resolve<ICoverFileDownloadService>(); }
            }

            protected ISyncManager SyncManager
            {
                get { return IoCContainer.Instance.Resolve<ISyncManager>(); }
            }

            /// <summary>
            /// False only while the trash collection is the selected collection.
            /// </summary>
            protected bool CanEdit
            {
                get { return !ViewModel.HasSelectedCollection || !(ViewModel.SelectedCollection is TrashCollectionBookshelfItem); }
            }

            /// <summary>
            /// Hidden in picking mode and inside the trash collection; Update uses it to override
            /// the per-type status icon.
            /// </summary>
            protected bool ShowStatusIcon
            {
                get { return !ViewModel.IsInPickingMode && (!ViewModel.HasSelectedCollection || !(ViewModel.SelectedCollection is TrashCollectionBookshelfItem)); }
            }

            /// <summary>
            /// Cover.Tag is set to the transform before the request starts. Resize(width, 0) keeps
            /// the aspect ratio, and OnlyScaleDown skips enlarging: with width 300 a 600x900 file
            /// becomes 300x450, while a 200x300 file stays as it is. The placeholder shows until
            /// the bitmap arrives.
            /// </summary>
            private void LoadCover(Context context, string coverPath, int coverWidth, CoverTransform transform)
            {
                Cover.Tag = transform;
                Picasso.With(context)
                    .Load("file://" + coverPath)
                    .Resize(coverWidth, 0)
                    .OnlyScaleDown()
                    .Tag(_adapter)
                    .Placeholder(Resource.Drawable.DefaultCoverNormal)
                    .Transform(transform)
                    .Into(Cover);
            }

            /// <summary>
            /// Content is bound first, then the edit and picking overlays are applied. The overlays
            /// override visibilities set by the per-type methods, so this order must be kept.
            /// </summary>
            public virtual void Update(Activity activity, BookshelfItem item)
            {
                UpdateBookItem(activity, item);
                var isAddItem = item is AddCollectionBookshelfItem || item is AddBookBookshelfItem;
                // Remove shows only in edit mode, for items that are neither add entries nor
                // trash, and for collections only when they are custom. For example, a built-in
                // collection in edit mode gets Gone.
                var isRemoveVisible = ViewModel.IsInEditMode && !isAddItem && !(item is TrashCollectionBookshelfItem) && (!(item is CollectionBookshelfItem) || (item as CollectionBookshelfItem).IsCustom);
                Remove.Visibility = isRemoveVisible
                    ? ViewStates.Visible
                    : ViewStates.Gone;
                Picked.Visibility = ViewModel.IsInPickingMode && !isAddItem
                    ? ViewStates.Visible
                    : ViewStates.Gone;
                
                // For add items the status icon stays as their own update method set it.
                if(!ShowStatusIcon && !isAddItem)
                    StatusIcon.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// Items matching none of the four types leave every view as the previous bind left it.
            /// </summary>
            private void UpdateBookItem(Context context, BookshelfItem item)
            {
                var coverWidth = context.Resources.GetDimensionPixelSize(CoverWidthDimen);
                var book = item as BookBookshelfItem;
                if (book != null)
                {
                    UpdateBookShelfItem(context, book, coverWidth);
                    return;
                }
                var collection = item as CollectionBookshelfItem;
                if (collection != null)
                {
                    UpdateCollectionBookShelfItem(context, collection, coverWidth);
                    return;
                }
                if (item is AddCollectionBookshelfItem)
                {
                    UpdateAddCollectionBookShelfItem(context);
                }
                else if (item is AddBookBookshelfItem)
                {
                    UpdateAddBookShelfItem(context);
                }
            }

            /// <summary>
            /// Differs from the add-collection variant only in hiding CollectionTop and in its
            /// title text.
            /// </summary>
            protected virtual void UpdateAddBookShelfItem(Context context)
            {
                Picasso.With(context).CancelRequest(Cover);
                Cover.SetImageResource(Resource.Drawable.AddPicture);
                CollectionCover.Visibility = ViewStates.Invisible;
                CollectionTop.Visibility = ViewStates.Gone;
                Cover.Visibility = ViewStates.Visible;
                Count.Visibility = ViewStates.Gone;
                StatusIcon.Visibility = ViewStates.Gone;
                DownloadProgress.Visibility = ViewStates.Gone;
                ActionIcon.Alpha = 0.5f;
                ActionIcon.SetImageResource(Resource.Drawable.AddAction);
                ActionIcon.Visibility = ViewStates.Visible;
                FragmentSash.Visibility = ViewStates.Gone;
                FragmentSashCaption.Visibility = ViewStates.Gone;
                Title.Visibility = ViewStates.Visible;
                Title.Text = StringResources.BookshelvesAddElement;
                ReadingProgressBar.Visibility = ViewStates.Gone;
                MarkAsRead.Visibility = ViewStates.Gone;
                UserRating.Visibility = ViewStates.Gone;
            }

            protected virtual void UpdateAddCollectionBookShelfItem(Context context)
            {
                Picasso.With(context).CancelRequest(Cover);
                Cover.SetImageResource(Resource.Drawable.AddPicture);
                CollectionCover.Visibility = ViewStates.Invisible;
                CollectionTop.Visibility = ViewStates.Visible;
                Cover.Visibility = ViewStates.Visible;
                Count.Visibility = ViewStates.Gone;
                StatusIcon.Visibility = ViewStates.Gone;
                DownloadProgress.Visibility = ViewStates.Gone;
                ActionIcon.Alpha = 0.5f;
                ActionIcon.SetImageResource(Resource.Drawable.AddAction);
                ActionIcon.Visibility = ViewStates.Visible;
                FragmentSash.Visibility = ViewStates.Gone;
                FragmentSashCaption.Visibility = ViewStates.Gone;
                Title.Visibility = ViewStates.Visible;
                Title.Text = StringResources.BookshelvesCreateNewCollection;
                ReadingProgressBar.Visibility = ViewStates.Gone;
                MarkAsRead.Visibility = ViewStates.Gone;
                UserRating.Visibility = ViewStates.Gone;
            }

            protected virtual void UpdateCollectionBookShelfItem(Context context, CollectionBookshelfItem item, int coverWidth)
            {
                if (item.HasCoverUrl)
                {
                    // Trimming the slashes stops Path.Combine from treating the URL as rooted and
                    // dropping DocumentFolder. For example, "/covers/a.jpg" becomes
                    // DocumentFolder/covers/a.jpg.
                    var coverFilename = System.IO.Path.Combine(Config.Instance.DocumentFolder, item.CoverUrl.Trim('/'));
                    // Collection covers get a minimum height of 1.35 times the width; a width of
                    // 200 px gives 270.
                    var coverHeight = (int) (coverWidth*1.35f);
                    var transform = new CoverTransform(coverWidth)
                    {
                        MinHeight = coverHeight,
                        Caption = item.Name + " (" + item.CoverUrl + ")"
                    };

                    if (File.Exists(coverFilename))
                    {
                        LoadCover(context, coverFilename, coverWidth, transform);
                    }
                    else
                    {
                        // Cancels any pending load on this recycled view, so a late result from
                        // the previous item cannot replace the default cover.
                        Picasso.With(context).CancelRequest(Cover);
                        Cover.SetImageResource(Resource.Drawable.DefaultCoverNormal);
                        // Downloads only when a remote URL exists and no sync is running.
                        // Completion reaches the adapter's OnCoverDownloaded, which requests a
                        // refresh so this path finds the file next time.
                        if (item.HasRemoteCoverUrl && !SyncManager.InProgress)
                        {
                            CoverFileDownloadService.Enqueue(item.RemoteCoverUrl, coverFilename);
                        }
                    }
                }
                else
                {
                    Picasso.With(context).CancelRequest(Cover);
                    Cover.SetImageResource(Resource.Drawable.DefaultCoverNormal);
                }

                CollectionCover.Visibility = ViewStates.Visible;
                CollectionTop.Visibility = ViewStates.Visible;
                Count.Text = item.Count.ToString();
                Count.Visibility = ViewStates.Visible;
                StatusIcon.Visibility = ViewStates.Gone;
                DownloadProgress.Visibility = ViewStates.Gone;
                ActionIcon.Visibility = ViewStates.Gone;
                FragmentSash.Visibility = ViewStates.Gone;
                FragmentSashCaption.Visibility = ViewStates.Gone;
                Title.Visibility = ViewStates.Visible;
                Title.Text = item.Name;
                Cover.Visibility = ViewStates.Visible;
                Remove.SetImageResource(Resource.Drawable.DeleteAction);
                ReadingProgressBar.Visibility = ViewStates.Gone;
                MarkAsRead.Visibility = ViewStates.Gone;
                UserRating.Visibility = ViewStates.Gone;
                Picked.Selected = item.IsSelected;
            }

            protected virtual void UpdateBookShelfItem(Context context, BookBookshelfItem shelfItem, int coverWidth)
            {
                var book = shelfItem;

                string coverFilename = null;
                if (book.HasCoverUrl)
                {
                    coverFilename = System.IO.Path.Combine(Config.Instance.DocumentFolder, book.CoverUrl.Trim('/'));
                    // Books use a square minimum height, equal to the width, unlike the 1.35 ratio
                    // for collections.
                    var coverHeight = coverWidth; 
                    var transform = new CoverTransform(coverWidth)
                    {
                        MinHeight = coverHeight,
                        Caption = book.Title + " (" + book.CoverUrl + ")"
                    };

                    if (File.Exists(coverFilename))
                    {
                        LoadCover(context, coverFilename, coverWidth, transform);
                    }
                    else
                    {
                        Picasso.With(context).CancelRequest(Cover);
                        Cover.SetImageResource(Resource.Drawable.DefaultCoverNormal);
                        if (book.HasRemoteCoverUrl && !SyncManager.InProgress)
                        {
                            CoverFileDownloadService.Enqueue(book.RemoteCoverUrl, coverFilename);
                        }
                    }
                }
                else
                {
                    Picasso.With(context).CancelRequest(Cover);
                    Cover.SetImageResource(Resource.Drawable.DefaultCoverNormal);
                }

                CollectionCover.Visibility = ViewStates.Invisible;
                CollectionTop.Visibility = ViewStates.Gone;
                Count.Visibility = ViewStates.Gone;

                var downloading = false;

                // Looks up the version by the shelf item's id. With no version found, the book is
                // treated as not downloading.
                var version = VersionInfo.getById(shelfItem.Id);
                 
                if (version != null)
                {
                    if(LazyDownloadWorkflow.isDownloading(version))
                    {
                        var download = LazyDownloadWorkflow.GetDownloadState(version);
                        // The cast to int truncates, so 42.9 shows as 42.
                        DownloadProgress.Progress = (int)download.CurrentProgress;
                        downloading = true;
                    }
                }

                // The status icon appears only for books not yet downloaded, outside edit and
                // picking modes.
                StatusIcon.Visibility = (book.IsDownloaded == false && ViewModel.IsInEditMode == false && ViewModel.IsInPickingMode == false)
                    ? ViewStates.Visible
                    : ViewStates.Gone;
                StatusIcon.SetImageResource(downloading ? Resource.Drawable.badge_downloading_active : Resource.Drawable.badge_downloading);
                // Reads the StatusIcon visibility set just above. The progress ring shows only
                // together with the icon, so these two statements must keep their order.
                DownloadProgress.Visibility = downloading && StatusIcon.Visibility == ViewStates.Visible
                    ? ViewStates.Visible
                    : ViewStates.Gone;
                ActionIcon.Visibility = ViewStates.Gone;
                FragmentSash.Visibility = book.IsSample ? ViewStates.Visible : ViewStates.Gone;
                // The caption mirrors the sash, so both appear only for samples.
                FragmentSashCaption.Visibility = FragmentSash.Visibility;
                FragmentSashCaption.Text = StringResources.sample;
                Cover.Visibility = ViewStates.Visible;
                Remove.SetImageResource(book.CanBeRestored ? Resource.Drawable.RestoreAction : Resource.Drawable.DeleteAction);
                Picked.Selected = book.IsSelected;
                // Marking as read forces a full bar whatever the recorded progress; progress 40 on
                // a book marked read shows 100.
                ReadingProgressBar.Progress = shelfItem.MarkedAsRead ? 100 : shelfItem.ReadingProgress;
                // Shown only when there is some progress or a read mark, and only if the item
                // allows progress to be shown.
                ReadingProgressBar.Visibility = (shelfItem.ReadingProgress > 0 || shelfItem.MarkedAsRead) && shelfItem.CanProgressBeShown ? ViewStates.Visible : ViewStates.Gone;
                MarkAsRead.Visibility = ViewModel.IsInEditMode && shelfItem.CanBeMarkAsRead ? ViewStates.Visible : ViewStates.Gone;
                UserRating.Visibility = ViewModel.IsInEditMode && shelfItem.CanUserRatingDialogBeShown ? ViewStates.Visible : ViewStates.Gone;
                SetUserRatingImageResource(shelfItem.HasUserRating);
				// Sets the bar colour according to whether the book is marked as read.
				ReadingProgressBar.SetReadingProgressBarColor(shelfItem.MarkedAsRead);
            }

            private void SetUserRatingImageResource(bool shelfItemHasUserRating)
            {
                UserRating.SetImageResource(shelfItemHasUserRating ? Resource.Drawable.ic_5star : Resource.Drawable.ic_action_rate);
            }

            /// <summary>
            /// Picasso target that scales a loaded bitmap to the cover width, with the height
            /// capped at 1.5 times that width.
            /// </summary>
            protected class CustomTarget : Java.Lang.Object, ITarget
            {
                private readonly ImageView _imageView;
                private readonly int _coverWidth;
                private readonly string _description;

                public CustomTarget(ImageView imageView, int coverWidth, string description)
                {
                    _imageView = imageView;
                    _coverWidth = coverWidth;
                    _description = description;
                }

                /// <summary>
                /// Failures are ignored, and the image view keeps whatever it showed before.
                /// </summary>
                public void OnBitmapFailed(global::Android.Graphics.Drawables.Drawable errorDrawable)
                {
                }

                public void OnBitmapLoaded(Bitmap bitmap, Picasso.LoadedFrom from)
                {
                    // A zero width would make the ratio below infinite, so such bitmaps are
                    // dropped.
                    if (bitmap.Width <= 0)
                    {
                        return;
                    }
                    if (_coverWidth != bitmap.Width)
                    {
                        // Example: coverWidth 200 and a 400x1000 bitmap give ratio 0.5 and a
                        // proportional height of 500. The cap of 300 wins, so the result is
                        // 200x300. A bitmap already 200 wide is shown unscaled.
                        var ratio = (float) _coverWidth/(float) bitmap.Width;
                        var height = System.Math.Min(_coverWidth*1.5f, ratio*bitmap.Height);
                        bitmap = Bitmap.CreateScaledBitmap(bitmap, _coverWidth, (int) height, true);
                    }
                    _imageView.SetImageBitmap(bitmap);
                }

                /// <summary>
                /// No placeholder is applied while loading.
                /// </summary>
                public void OnPrepareLoad(global::Android.Graphics.Drawables.Drawable placeHolderDrawable)
                {
                }
            }
        }

        #endregion Cell holders
    }
}
