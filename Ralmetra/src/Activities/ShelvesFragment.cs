/*
 * Shows the user's bookshelf as a grid or a list, both fed from one view model resolved from the
 * IoC container, and keeps the screen in step with it. View model property changes call BindData,
 * which runs on the UI thread and switches between the collection-name editor, the selection
 * header lines and the filter switch. After an adapter refreshes, any scroll the view model has
 * queued is applied. While the fragment is resumed, a broadcast receiver tracks book download
 * start, progress and finish, and the end of a sync requests a refresh. OnCreateView builds the
 * adapters before OnViewCreated and OnActivityCreated attach handlers to them, and OnPause and
 * OnDestroyView detach what was attached.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Controls;
using Ralmetra.Controls.GridViewHelpers;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.ViewModels;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Events;
using Square.Picasso;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Utils.Diag;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    public class ShelvesFragment : BaseFragment, IScrollableFragment
    {
        public const string Tag = "ShelvesFragment";

        /// <summary>
        /// Resolved once when the fragment is constructed. Because OnCreate sets RetainInstance,
        /// the same instance, and so the same view model, backs every view this fragment recreates.
        /// </summary>
        private IBookshelvesViewModel ViewModel { get; } = IoCContainer.Instance.Resolve<IBookshelvesViewModel>();

        /// <summary>
        /// These accessors look the view up again on every access, so they always return the
        /// current view's child. All of them except ProgressBar dereference View directly.
        /// </summary>
        protected ShelfView ShelfView => View.FindViewById<ShelfView>(Resource.Id.shelfs_view);
        protected ShelfListView ShelfListView => View.FindViewById<ShelfListView>(Resource.Id.shelfs_list_view);
        protected RelativeLayout ProgressLayout => View.FindViewById<RelativeLayout>(Resource.Id.progressLayout);
        protected ProgressBar ProgressBar => View?.FindViewById<ProgressBar>(Resource.Id.progress_bar);
        protected global::Ralmetra.Controls.Switch FilterButtons => View.FindViewById<global::Ralmetra.Controls.Switch>(Resource.Id.filter_buttons);
        protected TextView RegularTextLine => View.FindViewById<TextView>(Resource.Id.regular_text_line);
        protected TextView BoldTextLine => View.FindViewById<TextView>(Resource.Id.bold_text_line);

        protected EditText CollectionNameEdit => View.FindViewById<EditText>(Resource.Id.collectionNameEdit);
        /// <summary>
        /// The tag must match the one OnActivityCreated uses when it adds the top bar; a mismatch
        /// would make this return null and add a second top bar.
        /// </summary>
        protected ShelfsTopBar TopBar => ChildFragmentManager.FindFragmentByTag("ShelfsTopBarFragment") as ShelfsTopBar;
        /// <summary>
        /// Hides the base property with an as-cast, so it is null when the fragment is detached or
        /// the host is some other activity type.
        /// </summary>
        private TabsFragmentActivity Activity => base.Activity as TabsFragmentActivity;
        private ShelvesAdapter _adapter;
        private ShelvesListAdapter _listAdapter;

        private BookStatusReceiver _bookStatusReceiver;

        /// <summary>
        /// Static, so the flag holds for the whole process across fragment instances. It is set
        /// after any dialog result, while the Config flag is persisted only on Close.
        /// </summary>
        private static bool _wasBookshelvesTutorialDialogShown;

        private EndlessScrollListener _shelfScrollListener;
        private EndlessScrollListener _shelfListScrollListener;

        private static bool _wasUserRatingTutorialDialogShown;

        public ShelvesFragment()
        {

        }

        /// <summary>
        /// Used by the Xamarin runtime when it wraps an existing Java-side instance.
        /// </summary>
        public ShelvesFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// Image requests tagged with the grid adapter object are paused for every scroll state
        /// except Idle and Fling, which in practice means while the user drags with a finger.
        /// </summary>
        private void ShelfScrollListener_StateChanged(object sender, ScrollState state)
        {
			if (state == ScrollState.Idle || state == ScrollState.Fling)
            {
                Picasso.With(Activity).ResumeTag(_adapter);
            }
            else
            {
                Picasso.With(Activity).PauseTag(_adapter);
            }
        }

        /// <summary>
        /// Does the same for the list adapter's tag, so each view's image loading is paused
        /// independently of the other.
        /// </summary>
        private void ShelfListScrollListener_StateChanged(object sender, ScrollState state)
        {
			if (state == ScrollState.Idle || state == ScrollState.Fling)
            {
                Picasso.With(Activity).ResumeTag(_listAdapter);
            }
            else
            {
                Picasso.With(Activity).PauseTag(_listAdapter);
            }
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            // Hiding does nothing beyond the base call; only becoming visible again refreshes the
            // top bar and the items.
            if (hidden)
            {
                return;
            }

            TopBar?.UpdateStatus();
            ViewModel.RequestItemsRefresh(true);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Because the instance is retained, OnCreate runs once per fragment rather than on
            // every rotation. The tutorial decision below is therefore made once per instance.
            RetainInstance = true;

            // On the first creation only the bookshelves tutorial is shown; its callback does not
            // chain to the rating tutorial. The rating tutorial is considered only on a later
            // OnCreate, once either bookshelves flag is set.
            if (_wasBookshelvesTutorialDialogShown || Config.Instance.WasBookshelvesTutorialDialogShown)
            {
                ShowUserRatingTutorialDialog();
            }
            else
            {
                ShowTutorial();
            }
        }

        private void ShowTutorial()
        {
            // Any result suppresses the tutorial for the rest of the process, but only Close
            // stores that in Config, so other results let it show again after a restart.
            DialogService.ShowTutorialDialog().Subscribe(result =>
            {
                if (result == TutorialDialogResult.Close)
                {
                    Config.Instance.WasBookshelvesTutorialDialogShown = true;
                }

                _wasBookshelvesTutorialDialogShown = true;
            });
        }

        private void ShowUserRatingTutorialDialog()
        {
            // Same two-level rule: the static flag covers this process, and the Config flag covers
            // later runs.
            if (_wasUserRatingTutorialDialogShown || Config.Instance.WasUserRatingTutorialDialogShown)
            {
                return;
            }

            DialogService.ShowUserRatingTutorialDialog()
                .Subscribe(result =>
                {
                    if (result == TutorialDialogResult.Close)
                    {
                        Config.Instance.WasUserRatingTutorialDialogShown = true;
                    }

                    _wasUserRatingTutorialDialogShown = true;
                });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            var view = inflater.Inflate(Resource.Layout.shelves, container, false);

            var shelfView = view.FindViewById<ShelfView>(Resource.Id.shelfs_view);

            // Tablets keep the sizes from the layout; only phones compute column width and row
            // height from the screen.
            var isTablet = Resources.GetBoolean(Resource.Boolean.Tablet);

            int? rowHeight = null, columnWidth = null;

            if (!isTablet)
            {
                var display = Activity.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
                var point = new global::Android.Graphics.Point();
                display.GetSize(point);
                var deviceWidth = point.X;

                var gridNumColumns = 3;
                var itemsMargin = 16;

                // Integer math: on a 1080 px wide screen at density 3, 1080 / 3 = 360, minus 16 dp
                // = 48 px, gives 312.
                var itemWidth = deviceWidth / gridNumColumns - ConvertDpToPixels(itemsMargin, Activity);
                System.Console.WriteLine($"Column width: {itemWidth}");

                // The padding, column spacing and cover margin are removed from the item width to
                // get the cover's own width.
                var coverOffset = Activity.Resources.GetDimensionPixelSize(Resource.Dimension.shelf_view_padding_horizontal) +
                                  Activity.Resources.GetDimensionPixelSize(Resource.Dimension.shelf_view_spacing_between_columns) +
                                  Activity.Resources.GetDimensionPixelSize(Resource.Dimension.shelf_view_cover_margin);
                var coverLabelHeight = Activity.Resources.GetDimensionPixelSize(Resource.Dimension.shelf_view_spacing_vertical) +
                                       Activity.Resources.GetDimensionPixelSize(Resource.Dimension.shelf_view_label_max_height);

                columnWidth = itemWidth - coverOffset;
                System.Console.WriteLine($"Cover width: {columnWidth}");

                // The cover height is 1.5 times its width, plus the label block. If coverOffset is
                // 32, the cover is 280 wide and 420 tall; with a 60 px label block the row is 480,
                // and any fraction is truncated by the cast.
                var itemHeight = columnWidth * 1.5 + coverLabelHeight;
                rowHeight = (int)itemHeight;
                System.Console.WriteLine($"Row height: {rowHeight}");

                // The grid gets the full item width as its column width, while the adapter below
                // receives the narrower cover width.
                shelfView.SetColumnWidth(itemWidth);
                shelfView.RowHeight = rowHeight;
            }

            var shelfListView = view.FindViewById<ShelfListView>(Resource.Id.shelfs_list_view);

            // On tablets both sizes are null here, so the adapter receives 0 for each.
            _adapter = new ShelvesAdapter(Activity, rowHeight ?? 0, columnWidth ?? 0);
            // Both adapters share one handler, so a queued scroll is applied after whichever
            // adapter reports a data change first.
            _adapter.AfterNotifyDataSetChanged += AdapterAfterNotifyDataSetChanged;
            shelfView.Adapter = _adapter;

            // Touching either view cancels a pending scroll after download; see ShelfView_Touch.
            shelfView.Touch += ShelfView_Touch;

            _listAdapter = new ShelvesListAdapter(Activity, shelfListView);
            _listAdapter.AfterNotifyDataSetChanged += AdapterAfterNotifyDataSetChanged;
            shelfListView.Adapter = _listAdapter;

            shelfListView.Touch += ShelfView_Touch;

            return view;
        }

        private void AdapterAfterNotifyDataSetChanged(object sender, EventArgs e)
        {
            // The checks run in priority order: book id, then collection id, then top. Stays -1
            // when there is nothing to do.
            var scrollToPosition = -1;

            if (ViewModel.PendingScrollToBookId.HasValue)
            {
                var bookItem = ViewModel.Items.OfType<BookBookshelfItem>()
                    .FirstOrDefault(item => item.Id == ViewModel.PendingScrollToBookId.Value);

                // A pending id is cleared only once its item is found. If the book is not in Items
                // yet, the request survives until a later data change. While it waits, it also
                // blocks the collection and top requests.
                if (bookItem != null)
                {
                    // The item's index in Items is used directly as the view's selection position.
                    scrollToPosition = ViewModel.Items.IndexOf(bookItem);
                    ViewModel.PendingScrollToBookId = null;
                }
            }
            else if (ViewModel.PendingScrollToCollectionId.HasValue)
            {
                var collectionItem = ViewModel.Items.OfType<CollectionBookshelfItem>()
                    .FirstOrDefault(item => item.Id == ViewModel.PendingScrollToCollectionId.Value);

                if (collectionItem != null)
                {
                    scrollToPosition = ViewModel.Items.IndexOf(collectionItem);
                    ViewModel.PendingScrollToCollectionId = null;
                }
            }
            else if (ViewModel.PendingScrollToTop)
            {
                ViewModel.PendingScrollToTop = false;
                scrollToPosition = 0;
            }

            if (scrollToPosition >= 0)
            {
                // The selection runs 250 ms later. The view is chosen by the setting at that
                // moment, and the ShelfView and ShelfListView properties look the view up again
                // then.
                using (var handler = new Handler())
                {
                    handler.PostDelayed(() =>
                    {
                        if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView)
                        {
                            ShelfListView?.SetSelection(scrollToPosition);
                        }
                        else
                        {
                            ShelfView?.SetSelection(scrollToPosition);
                        }
                    }, 250);
                }
            }
        }

        /// <summary>
        /// Truncates toward zero, so 16 dp at density 2.75 (44.0 px) gives 44, and a fractional
        /// result such as 43.9 drops to 43.
        /// </summary>
        public static int ConvertDpToPixels(int dp, Context context)
        {
            return (int)ContextHelper.DpToPixels(context, dp);
        }

        public override  void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This is paired with the removal in OnDestroyView. The view model outlives each view,
            // so without that removal one more handler would pile up on every view recreation.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Assigned before the TextChanged handler is attached, so this starting text is not
            // copied into the view model.
            CollectionNameEdit.Text = StringResources.BookshelvesCollectionNameHint;
            // The filters run in order: the length cap first, then the validator. The activity is
            // passed as a lambda, so it is read when the filter runs, not now.
            var filters = new IInputFilter[]
            {
                new InputFilterLengthFilter(ViewModel.MaxCollectionNameLength),
                new InputDialogFragment.InputEditTextFilter(() => Activity, ViewModel.CollectionNameValidator)
            };

            CollectionNameEdit.SetFilters(filters);

            CollectionNameEdit.SetTypeface(TypefaceManager.Get("DroidSerif.ttf"), TypefaceStyle.Normal);

            // Every edit is copied to the view model. ViewModel_PropertyChanged ignores this
            // property, so typing does not call BindData and rewrite the text mid-edit.
            CollectionNameEdit.TextChanged += (s, e) =>
            {
                ViewModel.CurrentCollectionName = CollectionNameEdit.Text;
            };
        }

        public override void OnDestroyView()
        {
            // Undoes each subscription made in OnCreateView and OnViewCreated, and stops the
            // adapters' streams, before the base tears the view down.
            _adapter.AfterNotifyDataSetChanged -= AdapterAfterNotifyDataSetChanged;
            _listAdapter.AfterNotifyDataSetChanged -= AdapterAfterNotifyDataSetChanged;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            _adapter.UnsubscribeFromStreams();
            _listAdapter.UnsubscribeFromStreams();

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log.Verbose(this, $"ViewModel.PropertyChanged propertyName={e.PropertyName}");

            // The name is already shown in the editor, which is the source of the change, so
            // rebinding is skipped.
            if (e.PropertyName == nameof(IBookshelvesViewModel.CurrentCollectionName))
            {
                return;
            }

            BindData();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var transaction = ChildFragmentManager.BeginTransaction();

            // After a recreate, the retained child fragment manager may already hold the top bar,
            // so one is added only when the tag lookup fails. The transaction is committed even
            // when it is empty.
            if (TopBar == null)
            {
                var topBar = new ShelfsTopBar();
                transaction.Add(Resource.Id.topBar, topBar, "ShelfsTopBarFragment");
            }

            transaction.Commit();

            // Button order sets the index used by Initialize: 0 is the All button, which calls
            // ShowBooks, and 1 is Collections.
            FilterButtons.AddButton(StringResources.BookshelvesFilterAll, (sender, e) =>
            {
                ViewModel.ShowBooks();
            }, true);

            FilterButtons.AddButton(StringResources.BookshelvesFilterCollections, (sender, e) =>
            {
                ViewModel.ShowCollections();
            }, true);

            // Index 0 when the filter is Books, otherwise 1, so any filter other than Books starts
            // on Collections.
            FilterButtons.Initialize(ViewModel.ItemTypeFilter == BookshelfItemTypeFilter.Books ? 0 : 1, false);

            // Created here, but registered only in OnResume and unregistered in OnPause.
            _bookStatusReceiver = new BookStatusReceiver(this);

            // Each view gets its own scroll listener, so image pausing follows that view's own
            // scroll state.
            _shelfScrollListener  = new EndlessScrollListener();
	    _shelfScrollListener.StateChanged += ShelfScrollListener_StateChanged;
	    ShelfView.SetOnScrollListener(_shelfScrollListener);

            _shelfListScrollListener = new EndlessScrollListener();
            _shelfListScrollListener.StateChanged += ShelfListScrollListener_StateChanged;
            ShelfListView.SetOnScrollListener(_shelfListScrollListener);

            // Swaps the progress spinner's drawable only when this hardware flag is set.
            if (DeviceHardwareUtils.IsInkBookFocus)
            {
                ProgressBar.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.inkbook_progress);
            }
        }

        /// <summary>
        /// Every action runs through TryExecute, which passes the fragment in as the argument.
        /// </summary>
        public class BookStatusReceiver : FragmentBroadcastReceiver<ShelvesFragment>
        {
            public BookStatusReceiver(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {

            }

            public BookStatusReceiver(ShelvesFragment fragment)
                : base(fragment)
            {

            }

            public override void OnReceive(Context context, Intent intent)
            {
                // A missing id reads as -1, a missing progress as 0, and the title can be null.
                var id = intent.GetLongExtra("id", -1);
                var isSample = intent.GetBooleanExtra("is_sample", false);
                var progress = intent.GetIntExtra("progress", 0);
                var title = intent.GetStringExtra("title");

                // For samples, only a finished download is handled. Start and progress broadcasts
                // for samples fall through the switch and return, and the sample is never looked
                // up in Items.
                if (isSample)
                {
                    switch (intent.Action)
                    {
                        case "book_download_finished":
                            var succeed = intent.GetBooleanExtra("succeed", false);

                            TryExecute(fragment =>
                            {
                                if (succeed)
                                {
                                    DialogService.ShowToast(string.Format(StringResources.SampleDownloadedWithName, title), 2000);
                                    fragment.ViewModel.RequestItemsRefresh(true);
                                }
                                else
                                {
                                    DialogService.ShowToast(string.Format(StringResources.ErrorDuringDownloadingSampleContentWithName, title), 2000);
                                }
                            });
                            break;
                    }

                    return;
                }

                TryExecute(fragment =>
                {
                    // The lookup is by id among book items only. Broadcasts for a book not
                    // currently in Items are dropped here, including finish, so no toast or dialog
                    // appears for it.
                    var book = fragment.ViewModel.Items.FirstOrDefault(x => x is BookBookshelfItem && ((BookBookshelfItem) x).Id == id) as BookBookshelfItem;

                    if (book == null)
                    {
                        return;
                    }

                    // The book item is locked while its fields are read or written for this
                    // action.
                    lock (book)
                    {
                        switch (intent.Action)
                        {
                            case "book_download_started":
                                // A start only triggers a full refresh; the item's fields are not
                                // touched.
                                fragment.ViewModel.RequestItemsRefresh(true);
                                return;
                            case "book_download_finished":
                                var succeed = intent.GetBooleanExtra("succeed", false);
                                var error = intent.GetStringExtra("error");

                                if (succeed)
                                {
                                    DialogService.ShowToast(string.Format(StringResources.BookDownloadedWithName, title), 2000);
									 // The refresh runs off the UI thread and the scroll is posted
									 // back to it. The target is found by title, not id, so with
									 // duplicate titles the first match wins.
									 var scrollAfterDownload = fragment.ViewModel.ScrollAfterDownload;
									 Task.Factory.StartNew(() =>
                                    {
                                        fragment.ViewModel.RequestItemsRefresh(true);

                                        if (!scrollAfterDownload)
                                        {
                                            return;
                                        }

                                        var item = fragment.ViewModel.Items.FirstOrDefault(b => b is BookBookshelfItem && ((BookBookshelfItem)b).Title == title);

                                        if (item == null)
                                        {
                                            return;
                                        }

                                        var position = fragment.ViewModel.Items.IndexOf(item);

                                        fragment.Activity?.RunOnUiThread(() => fragment.ShelfView.SmoothScrollToPosition(position));
                                    });
                                }
                                else if (!string.IsNullOrEmpty(error))
                                {
                                    // The receiver's error text is shown as given; without one, a
                                    // generic message naming the title is shown instead.
                                    DialogService.ShowMessageDialog(error, StringResources.Ok).Subscribe();
                                }
                                else
                                {
                                    DialogService.ShowMessageDialog(string.Format(StringResources.ErrorDuringDownloadingBookContentWithName, title), StringResources.Ok).Subscribe();
                                }

                                // Reset after every finish, whether it succeeded or not. The task
                                // above works from the copy taken before this reset, so the reset
                                // does not cancel a scroll already scheduled.
                                fragment.ViewModel.ScrollAfterDownload = false;
                                return;
                            case "book_download_progress":
                                // Writes the download state and percentage onto the cached item,
                                // then requests a refresh with false rather than the full refresh
                                // used elsewhere.
                                book.DownloadInProgress = true;
                                book.Progress = progress;

                                fragment.ViewModel.RequestItemsRefresh(false);
                                break;
                            // Any other action leaves the item unchanged.
                            default:
                                return;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Any touch cancels the queued scroll after download. Handled stays false, so the view
        /// still processes the touch normally.
        /// </summary>
        private void ShelfView_Touch(object sender, View.TouchEventArgs e)
        {
            ViewModel.ScrollAfterDownload = false;
            e.Handled = false;
        }

        public override void OnPause()
        {
            base.OnPause();

            SyncManager.Instance.OnStateChanged -= SyncManagerInstanceStateChanged;
            // This must mirror the registration in OnResume. Android throws if a receiver that is
            // not registered is unregistered.
            Activity.UnregisterReceiver(_bookStatusReceiver);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Only these three actions reach the receiver; its switch ignores anything else.
            var intentFilter = new IntentFilter("book_download_finished");
            intentFilter.AddAction("book_download_progress");
            intentFilter.AddAction("book_download_started");
            Activity.RegisterReceiver(_bookStatusReceiver, intentFilter);

            SyncManager.Instance.OnStateChanged += SyncManagerInstanceStateChanged;

            // Only the view matching the setting is shown, and only its adapter stays subscribed
            // to streams. A change of setting is therefore picked up on the next resume.
            ShelfView.SetVisibility(() => Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView);
            if (ShelfView.IsVisible())
            {
                _adapter.SubscribeToStreams();
            }
            else
            {
                _adapter.UnsubscribeFromStreams();
            }

            ShelfListView.SetVisibility(() => Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView);
            if (ShelfListView.IsVisible())
            {
                _listAdapter.SubscribeToStreams();
            }
            else
            {
                _listAdapter.UnsubscribeFromStreams();
            }

            ViewModel.RequestItemsRefresh(true);
        }

        private void SyncManagerInstanceStateChanged(SyncStateEventArgs e)
        {
            // Other sync states are ignored; items refresh only once a sync has finished.
            if (e.currentState == SyncState.sync_end)
            {
                ViewModel.RequestItemsRefresh(true);
            }
        }

        /// <summary>
        /// Entering edit mode always succeeds. Leaving it is blocked when the edited collection
        /// name cannot be saved.
        /// </summary>
        public void EditRequest()
        {
            if (ViewModel.ViewMode == BookshelfViewMode.Basic)
            {
                ViewModel.SwitchToEditMode();
            }
            else
            {
                if (!UpdateCollectionName())
                {
                    return;
                }

                ViewModel.SwitchToBasicMode();
            }
        }

        /// <summary>
        /// Returns true when there is no editable name, or when the name was saved; in that case
        /// the keyboard is hidden. On a failed save it focuses the editor and returns false.
        /// </summary>
        private bool UpdateCollectionName()
        {
            if (ViewModel.CanEditCurrentCollectionName)
            {
                if (!ViewModel.UpdateCurrentCollectionName())
                {
                    CollectionNameEdit.RequestFocus();
                    return false;
                }

                Activity.HideSoftKeyboard(CollectionNameEdit);
            }

            return true;
        }

        /// <summary>
        /// The same name check guards leaving the current view state, so an invalid name keeps the
        /// user on this state.
        /// </summary>
        public void BackRequest()
        {
            if (!UpdateCollectionName())
            {
                return;
            }

            ViewModel.PopViewState();
        }

        public void BindData()
        {
            Log.Verbose(this, $"BindData start");

            // Does nothing before attachment, or when there is no TabsFragmentActivity host.
            if (!_isAttached || Activity == null || ViewModel == null)
            {
                return;
            }

            // Posted through RunOnUiThread, so property changes raised on other threads can call
            // this. Off the UI thread, the finish log can print before the UI work runs.
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    TopBar?.UpdateStatus();

                    if (ViewModel.CanEditCurrentCollectionName)
                    {
                        // Writing only on a difference avoids firing TextChanged, which would copy
                        // the same value back into the view model.
                        if (CollectionNameEdit.Text != ViewModel.CurrentCollectionName)
                        {
                            CollectionNameEdit.Text = ViewModel.CurrentCollectionName;
                        }

                        CollectionNameEdit.Visibility = ViewStates.Visible;
                        BoldTextLine.Visibility = ViewStates.Gone;
                        RegularTextLine.Visibility = ViewStates.Gone;
                        FilterButtons.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        CollectionNameEdit.Visibility = ViewStates.Gone;

                        // A selected book takes precedence over a selected collection. The regular
                        // line is filled only in picking mode.
                        var hasSelectedItem = ViewModel.HasSelectedBook || ViewModel.HasSelectedCollection;
                        var regularText = string.Empty;
                        var boldText = string.Empty;

                        // Example: a selected book outside picking mode hides the regular line,
                        // shows the title in the bold line, and hides the filter.
                        if (ViewModel.HasSelectedBook)
                        {
                            regularText = ViewModel.IsInPickingMode ? StringResources.BookshelvesPickCollectionsForBook : string.Empty;
                            boldText = ViewModel.SelectedBook.Title;
                        }
                        else if (ViewModel.HasSelectedCollection)
                        {
                            regularText = ViewModel.IsInPickingMode ? StringResources.BookshelvesPickBooksForCollection : string.Empty;
                            boldText = ViewModel.SelectedCollection.Name;
                        }

                        RegularTextLine.Text = regularText;
                        BoldTextLine.Text = boldText;

                        RegularTextLine.Visibility = !string.IsNullOrEmpty(regularText) ? ViewStates.Visible : ViewStates.Gone;
                        BoldTextLine.Visibility = !string.IsNullOrEmpty(boldText) ? ViewStates.Visible : ViewStates.Gone;

                        FilterButtons.Visibility = hasSelectedItem ? ViewStates.Gone : ViewStates.Visible;
                    }
                }
                catch (System.Exception exception)
                {
                    Log.Verbose(this, $"{exception.Message} {exception.StackTrace}");
                }
            });

            Log.Verbose(this, $"BindData finish");
        }

        internal void FocusOnTopBar()
        {
            TopBar?.Focus();
        }

        public void ScrollUp()
        {
            if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView)
            {
                if (ShelfView?.ChildCount > 0)
                {
                    // The grid scrolls by the fixed row-height resource, not by the rowHeight
                    // computed in OnCreateView. One hardware flag selects an instant scroll
                    // instead of a smooth one.
                    var height = Resources.GetDimensionPixelSize(Resource.Dimension.shelf_row_height);

                    if (DeviceHardwareUtils.IsInkBookExplore || DeviceHardwareUtils.IsInkBookCalypso)
                    {
                        ShelfView.ScrollListBy(-height);
                    }
                    else
                    {
                        ShelfView.SmoothScrollBy(-height, 0);
                    }
                }
            }
            else if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView)
            {
                if (ShelfListView?.ChildCount > 0)
                {
                    // This pages by one screenful. For example, 1200 / 150 = 8 visible items, so
                    // from first position 20 the selection moves to 12, clamped at 0.
                    var visibleItemsCount = ShelfListView.MeasuredHeight / ShelfListView.GetChildAt(0).MeasuredHeight;
                    var selectedIndex = System.Math.Max(0, ShelfListView.FirstVisiblePosition - visibleItemsCount);
                    ShelfListView.SetSelection(selectedIndex);
                }
            }
        }

        public void ScrollDown()
        {
            if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView)
            {
                if (ShelfView?.ChildCount > 0)
                {
                    var height = Resources.GetDimensionPixelSize(Resource.Dimension.shelf_row_height);

                    if (DeviceHardwareUtils.IsInkBookExplore || DeviceHardwareUtils.IsInkBookCalypso)
                    {
                        ShelfView.ScrollListBy(height);
                    }
                    else
                    {
                        ShelfView.SmoothScrollBy(height, 0);
                    }
                }
            }
            else if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView)
            {
                if (ShelfListView?.ChildCount > 0)
                {
                    // Pages forward by the same count, so from 20 with 8 visible the selection
                    // moves to 28. This direction is not clamped to the item count.
                    var visibleItemsCount = ShelfListView.MeasuredHeight / ShelfListView.GetChildAt(0).MeasuredHeight;
                    var selectedIndex = System.Math.Max(0, ShelfListView.FirstVisiblePosition + visibleItemsCount);
                    ShelfListView.SetSelection(selectedIndex);
                }
            }
        }
    }
}
