/*
 * Shows the user's downloaded books as either a grid (ShelfView) or a list (ShelfListView),
 * picking one from GuiSettings.ShelfView on every resume. OnActivityCreated builds the top bar,
 * both adapters, the two broadcast receivers and the dialog handler once; OnResume then registers
 * the receivers and the sync-state handler, and OnPause removes them. BindData reloads the book
 * list from the database into the host activity's ShelfViewModel.BookList and pushes it to both
 * adapters on the UI thread. Cover taps open or download a book, and close taps ask for
 * confirmation; the answer returns through HandleMessage. The view model's ViewType,
 * ScrollAfterDownload and BookList are shared with the receivers and the top bar.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Android.Eink;
using Ralmetra.Android.Eink.Screens.Dialogs;
using Ralmetra.Api;
using Ralmetra.Controls;
using Ralmetra.Dialogs;
using Ralmetra.Extensions;
using Ralmetra.Fragments;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Model.Shelf;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Reader.Sync.Events;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Services;
using Ralmetra.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using View = global::Android.Views.View;


namespace Ralmetra.Activities
{
    /// <summary>
    /// Serves as the IUIMessageBox for AndroidContentOpenWF and as the Handler callback for dialog
    /// results. ScrollUp and ScrollDown let key-driven navigation page through whichever view is
    /// visible.
    /// </summary>
    public class ShelfsFragment:BaseFragment, IUIMessageBox, Handler.ICallback, IScrollableFragment
    {
        public const string Tag="ShelfsFragment";

        /// <summary>
        /// Serializes the body of BindData across threads. The UI-thread work that BindData posts
        /// can still run after the lock has been released.
        /// </summary>
        object bindLock = new object();
        private ShelfView _shelfView;
        private ShelfAdapter _adapter;
        private ShelfListView _shelfListView;
        private ShelfListAdapter _listAdapter;
        private RelativeLayout _progressLayout;
        private BookStatusReceiver _bookStatusReceiver;
        private SyncReceiver _syncReceiver;
        private Handler _dialogHandler;
        /// <summary>
        /// Set as the remove dialog's Type and compared with msg.Arg1 in HandleMessage, so only
        /// remove confirmations lead to a deletion.
        /// </summary>
        private const int DIALOG_REMOVE = 2131558425;
        /// <summary>
        /// Grid position last reported by ItemSelected on non-touch devices. BindData passes it
        /// back to SetSelection after each rebuild; it stays -1 until the first selection.
        /// </summary>
        private int lastSelectedItem = -1;


        protected ShelfView ShelfView { get { return this.FindViewById (Resource.Id.shelfViewShelfs, ref _shelfView); } }
        protected ShelfListView ShelfListView { get { return this.FindViewById (Resource.Id.shelfListView, ref _shelfListView); } }
        protected RelativeLayout ProgressLayout { get { return this.FindViewById (Resource.Id.layoutLoading, ref _progressLayout); } }
        /// <summary>
        /// Looked up by tag on every access, so it is null until the child transaction in
        /// OnActivityCreated has been executed. Callers check it before use.
        /// </summary>
        protected ShelfsTopBar TopBar { get { return ChildFragmentManager.FindFragmentByTag ("ShelfsTopBarFragment") as ShelfsTopBar; } }
        /// <summary>
        /// Hides the base property with a typed cast, because ShelfViewModel lives on
        /// TabsFragmentActivity. Every use of the view model relies on the host being that
        /// activity.
        /// </summary>
        TabsFragmentActivity Activity { get { return base.Activity as TabsFragmentActivity; } }

        #region Constructors

        public ShelfsFragment ()
        {
        }

        /// <summary>
        /// Used by Xamarin.Android when it has to create a managed peer for an existing Java
        /// object.
        /// </summary>
        public ShelfsFragment (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Hiding the fragment, for example on a tab switch, leaves edit mode in both adapters and
        /// in the view model. It then refreshes the top bar so it shows the Basic state again.
        /// </summary>
        public override void OnHiddenChanged (bool hidden)
        {
            base.OnHiddenChanged (hidden);
            // going away
            if (hidden) {
                if (_adapter != null) {
                    _adapter.EditMode = false;
                }
                if (_listAdapter != null) {
                    _listAdapter.EditMode = false;
                }
                Activity.ShelfViewModel.ViewType = ShelfViewType.Basic;
                if (TopBar != null) {
                    TopBar.UpdateStatus ();
                }
            }
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate (Resource.Layout.shelf_fragment, container, false);
        }

        /// <summary>
        /// The top bar is added only when no fragment with its tag exists, so a recreated activity
        /// does not get a second one. The adapters and their event subscriptions are created only
        /// once and are reattached to the views on later calls.
        /// </summary>
        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);

            var transaction = ChildFragmentManager.BeginTransaction ();

            if (TopBar == null) {
                var topBarFragment = new ShelfsTopBar ();
                transaction.Add (Resource.Id.topBarHolder, topBarFragment, "ShelfsTopBarFragment");
            }

            transaction.Commit ();

            if (_adapter == null) {
                _adapter = new ShelfAdapter (Activity);
                _adapter.CloseClick += GridCloseClick;
                _adapter.CoverClick += GridCoverClick;
            }

            ShelfView.Adapter = _adapter;
            ShelfView.Touch += ShelfView_Touch;

            if (_listAdapter == null) {
                _listAdapter = new ShelfListAdapter (Activity, ShelfListView);
                _listAdapter.CoverClick += ListCoverClick;
                _listAdapter.DownloadClick += ListDownloadClick;
                _listAdapter.ReadClick += ListReadClick;
                _listAdapter.CloseClick += ListCloseClick;
            }

            ShelfListView.Adapter = _listAdapter;
            // Devices without a touch screen are driven by keys. The grid therefore needs item
            // clicks, selection tracking and a visible selector drawn on top of the cover.
            if (!DeviceHardwareUtils.IsTouchScreen) {
                ShelfView.ItemSelected += ShelfView_ItemSelected;
                // to keep selection on unfocus
                ShelfView.NothingSelected += ShelfView_NothingSelected;
                ShelfView.ItemClick += ShelfView_ItemClick;
                ShelfView.ScrollEnabled = true;
                ShelfView.SetDrawSelectorOnTop (true);
                ShelfView.Selector = Resources.GetDrawable (Resource.Drawable.CustomBookShadow);
            }

            // Only created here; they receive nothing until OnResume registers them with the
            // activity.
            _bookStatusReceiver = new BookStatusReceiver (this);
            _syncReceiver = new SyncReceiver (this);

            // Passing this as the callback routes every message sent through the handler,
            // including the remove dialog's answer, to HandleMessage.
            _dialogHandler = new Handler (this);
        }

        private void ListCloseClick (object sender, BaseShelfAdapter<List<ShelfItem>>.CloseClickEventArgs e)
        {
            AskIfRemove (e.Item);
        }

        private void ListReadClick (object sender, ShelfListAdapter.ReadClickEventArgs e)
        {
            CoverClick (e.Item);
        }

        private void ListDownloadClick (object sender, ShelfListAdapter.DownloadClickEventArgs e)
        {
            Download (e.Item);
        }

        /// <summary>
        /// Any touch on the grid cancels the pending jump to the top after a download. Handled
        /// stays false so the grid still processes the touch itself.
        /// </summary>
        private void ShelfView_Touch (object sender, View.TouchEventArgs e)
        {
            Activity.ShelfViewModel.ScrollAfterDownload = false;
            e.Handled = false;
        }

        private void ShelfView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = _adapter [e.Position];
            CoverClick (item);
        }

        private void ShelfView_NothingSelected (object sender, AdapterView.NothingSelectedEventArgs e)
        {
        }

        private void ShelfView_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Activity.ShelfViewModel.ScrollAfterDownload = false;
            lastSelectedItem = e.Position;
        }

        private void ListCoverClick (object sender, BaseShelfAdapter<List<ShelfItem>>.CoverClickEventArgs e)
        {
            CoverClick (e.Item);
        }

        private void GridCoverClick (object sender, BaseShelfAdapter<ShelfItem>.CoverClickEventArgs e)
        {
            CoverClick (e.Item);
        }

        /// <summary>
        /// A tap while either adapter is in edit mode only leaves edit mode. Otherwise a book that
        /// BookDownloadService is still processing is ignored, and any other book goes to
        /// AndroidContentOpenWF. ScrollAfterDownload is set first, so a download started from here
        /// scrolls the grid to the top when it finishes.
        /// </summary>
        private void CoverClick (ShelfItem item)
        {
            Activity.ShelfViewModel.ScrollAfterDownload = true;
            if (_adapter.EditMode || _listAdapter.EditMode) {
                _adapter.EditMode = false;
                _listAdapter.EditMode = false;
                Activity.ShelfViewModel.ViewType = ShelfViewType.Basic;
                TopBar.UpdateStatus ();
            } else {

                if (item.DocId.HasValue && BookDownloadService.IsProcessingDocWithId (item.DocId.Value)) {
                    // wait
                } else {
                    var helper = new AndroidContentOpenWF (this.Activity, new ViewerTypeProvider (), this as IUIMessageBox);

                    // Needs item.Id to have a value. If no version record exists for it, the tap
                    // does nothing.
                    var ver = VersionInfo.getById (item.Id.Value);
                    if (ver == null) {
                        return;
                    }
                    // When Open returns false, the same item is downloaded instead.
                    if (helper.Open (ver, -1) == false) {
                        Download (item);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves edit mode in both adapters and the view model. It starts the download only while
        /// no sync is running. The adapters are notified in both cases, so the edit-mode change
        /// always appears.
        /// </summary>
        private void Download (ShelfItem item)
        {
            _adapter.EditMode = false;
            _listAdapter.EditMode = false;
            Activity.ShelfViewModel.ViewType = ShelfViewType.Basic;
            if (!SyncManager.Instance.IsInProgress) {
                // Set before the service call so the cell can show progress before the first
                // book_download_started broadcast arrives.
                item.DownloadInProgress = true;
                BookDownloadService.DownloadBook (Activity, item.Id.Value);
            }
            _adapter.NotifyDataSetChanged ();
            _listAdapter.NotifyDataSetChanged ();
        }

        private void GridCloseClick (object sender, BaseShelfAdapter<ShelfItem>.CloseClickEventArgs e)
        {
            AskIfRemove (e.Item);
        }

        /// <summary>
        /// Must stay paired with OnResume, because Android's UnregisterReceiver throws for a
        /// receiver that was never registered.
        /// </summary>
        public override void OnPause ()
        {
            base.OnPause ();
            SyncManager.Instance.OnStateChanged -= SyncManagerInstanceStateChanged;
            Activity.UnregisterReceiver (_syncReceiver);
            Activity.UnregisterReceiver (_bookStatusReceiver);
        }

        public override void OnResume ()
        {
            base.OnResume ();
            // The action strings must match those checked in SyncReceiver and
            // BookStatusReceiver.OnReceive.
            var syncIntentFilter = new IntentFilter ("sync_completed");
            syncIntentFilter.AddAction ("sync_new_book");
            Activity.RegisterReceiver (_syncReceiver, syncIntentFilter);
            var bookIntentFilter = new IntentFilter ("book_download_finished");
            bookIntentFilter.AddAction ("book_download_progress");
            bookIntentFilter.AddAction ("book_download_started");
            Activity.RegisterReceiver (_bookStatusReceiver, bookIntentFilter);
            SyncManager.Instance.OnStateChanged += SyncManagerInstanceStateChanged;
            // Exactly one of the two views is visible when the setting is GridView or ListView;
            // any other value hides both.
            ShelfView.Visibility = Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView ? ViewStates.Visible : ViewStates.Gone;
            ShelfListView.Visibility = Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView ? ViewStates.Visible : ViewStates.Gone;
            // Rebinds on every resume to pick up downloads, removals and syncs that happened while
            // the fragment was paused.
            BindData ();
        }
        #endregion

        /// <summary>
        /// Queries ebooks and samples but no papers, newest download first. Manuals are omitted
        /// except on InkBook devices. The result replaces BookList with a new list of ShelfItems
        /// that carry only the icon URL, title, id and author.
        /// </summary>
        private void RefreshList ()
        {
            var args = new SearchArgument {
                    Limit = -1,
                    Order = ItemSortOrder.DATE_DOWNLOAD_DESC,
                    AllowEbooks = true,
                    AllowPapers = false,
                    IncludeSamples = true,
                    OmitManuals = !DeviceHardwareUtils.IsInkBook,
                    OmitPlatformExtension = true
                };
            var content = ItemSearch.FindBooks (args);
            // Locks the old list object while the property is being reassigned.
            lock (Activity.ShelfViewModel.BookList) {
                Activity.ShelfViewModel.BookList =
                        content.Select (
                                x =>
                                new ShelfItem (x.IconUrl) {
                                    Title = x.DocumentName,
                                    Id = x.Id,
                                Author = x.DocumentAuthor
                                }).ToList ();
            }
        }

        /// <summary>
        /// Only the Completed state triggers a rebind; every other sync state is ignored here.
        /// </summary>
        private void SyncManagerInstanceStateChanged (SyncStateEventArgs e)
        {
            if (e.currentState == Core.Comm.SyncState.Completed) {
                BindData ();
            }
        }

        /// <summary>
        /// Toggles between Basic and Edit, keeping both adapters in step with the view model's
        /// ViewType.
        /// </summary>
        public void EditRequest ()
        {
            UseApplicationContext<RalmetraApplication> (app => {
                if (Activity.ShelfViewModel.ViewType == ShelfViewType.Basic) {
                    Activity.ShelfViewModel.ViewType = ShelfViewType.Edit;
                    _adapter.EditMode = true;
                    _listAdapter.EditMode = true;
                } else {
                    Activity.ShelfViewModel.ViewType = ShelfViewType.Basic;
                    _adapter.EditMode = false;
                    _listAdapter.EditMode = false;
                }
            });
        }

        /// <summary>
        /// Returns at once when the fragment is detached or has no activity. The spinner appears
        /// first, then RefreshList runs on the calling thread, and the list and edit flag go to
        /// both adapters on the UI thread. Focus and the last selection are restored before the
        /// spinner is hidden.
        /// </summary>
        public void BindData ()
        {
            if (!_isAttached || Activity == null)
                return;

            lock (bindLock) {
                Activity?.RunOnUiThread (() => {
                    if (ProgressLayout != null && _isAttached) {
                        ProgressLayout.Visibility = ViewStates.Visible;
                    }
                });

                // Read before the rebuild so focus can be handed back to the grid after SetList.
                var focusOnShelf = ShelfView != null && ShelfView.HasFocus;
                RefreshList ();
                // Read after RefreshList so the adapters get the view model's current edit state.
                var edit = Activity.ShelfViewModel.ViewType == ShelfViewType.Edit;
                Activity?.RunOnUiThread (() => {

                    if (ShelfView.Adapter != null) {
                        (ShelfView.Adapter as ShelfAdapter).EditMode = edit;
                        (ShelfView.Adapter as ShelfAdapter).SetList (Activity.ShelfViewModel.BookList);
                        if (focusOnShelf) {
                            ShelfView.RequestFocus ();
                        }
                        ShelfView.SetSelection (lastSelectedItem);
                    }

                    if (ShelfListView.Adapter != null) {
                        (ShelfListView.Adapter as ShelfListAdapter).EditMode = edit;
                        (ShelfListView.Adapter as ShelfListAdapter).SetList (Activity.ShelfViewModel.BookList, true);
                    }

                    if (ProgressLayout != null) {
                        ProgressLayout.Visibility = ViewStates.Gone;
                    }
                });
            }
        }

        internal void FocusOnTopBar ()
        {
            if (TopBar != null) {
                TopBar.Focus ();
            }
        }

        /// <summary>
        /// Does nothing while a sync is running. The book id is stored with the dialog, and the
        /// dialog gets a message from _dialogHandler, so the answer and the id reach HandleMessage
        /// later.
        /// </summary>
        private void AskIfRemove (ShelfItem item)
        {
            if (SyncManager.Instance.IsInProgress)
                return;

            var dialog = new OkCancelDialogFragment (
                Issue.GetRemoveAckText (VersionInfo.getById (item.Id.Value)),
                null,
                global::Android.Resource.Drawable.IcDialogInfo,
                global::Android.Resource.String.Ok) { Type = DIALOG_REMOVE };
            dialog.StoreLong (item.Id.Value);
            dialog.SetCallback (_dialogHandler.ObtainMessage ());
            dialog.Show (FragmentManager, string.Empty);
        }

        /// <summary>
        /// Shows the error as an OK dialog under the "open-book-err" tag.
        /// </summary>
        public void ShowMessage (string m)
        {
            new OkDialogFragment (m, null, global::Android.Resource.Drawable.IcDialogInfo, global::Android.Resource.String.Ok).Show (FragmentManager, "open-book-err");
        }

        /// <summary>
        /// These IUIMessageBox answers all decline, so opening a book never asks about downloads or
        /// content types from here.
        /// </summary>
        public bool AskDownloadStart (VersionInfo ver)
        {
            return false;
        }

        public bool AskDownloadCancel (VersionInfo ver)
        {
            return false;
        }

        public bool SelectContentType (VersionInfo ver, out ContentType type)
        {
            type = default (ContentType);
            return false;
        }

        /// <summary>
        /// Arg1 selects the dialog type. A remove dialog whose Arg2 equals the constant checked
        /// here returns without deleting anything; for any other Arg2 the id is read from the
        /// message data under "long". The method always reports the message as handled, and the
        /// finally block disposes it even if removal throws.
        /// </summary>
        public bool HandleMessage (Message msg)
        {
            try {
                var type = msg.Arg1;
                if (type == DIALOG_REMOVE) {
                    if (msg.Arg2 == 2131558410)
                        return true;
                    var id = msg.Data.GetLong ("long");
                    RemoveFromShelf (id);
                }
                return true;
            }
            finally {
                msg.Dispose ();
            }
        }

        /// <summary>
        /// Handles three cases. A local-only document loses its record and its file. A sample loses
        /// its sample record. A full issue has each content file deleted and its DownloadedSize
        /// reset to 0, then moves to the trash. In the last two cases the item is taken out of
        /// BookList and the shelf is rebound.
        /// </summary>
        private void RemoveFromShelf (long id)
        {
            var doc = VersionInfo.getById (id);
            if (doc == null)
                return;
            // local only case
            if (doc.Document.IsLocalOnly) {
                VersionInfo.delete (doc);
                Docs.remove (doc.FileName);
            }
            // else sample case
            else if (doc.IsSample) {
                var sample = SampleInfo.getByVersionId (doc.Id);
                // With no sample record left, the user is still told the delete succeeded. The
                // method returns before BookList is touched or BindData runs.
                if (sample == null) {
                    Toast.MakeText (Activity, GetString (Resource.String.successfullyDelete), ToastLength.Short).Show ();
                    return;
                }
                SampleInfo.delete (sample.FullBookId, sample.FullBookVersion, false);
            }
            // full issue case
            else {
                foreach (var c in doc.GetContent ()) {
                    // A failure on one content file is logged and the loop goes on, so the other
                    // files are still cleared and the issue is still moved to the trash.
                    try {
                        Docs.Delete (c);
                        c.DownloadedSize = 0;
                        c.save ();
                    } catch (Exception ex) {
                        Core.Utils.Diag.Log.Warning (this, "failed to remove content of {0}: {1}", doc.DocumentId, ex);
                    }
                }
                Issue.moveToTrash (doc, doc.Document.Category.IsPaper);
            }
            // Matches on Id.Value, so every item in BookList must have an id.
            var item = Activity.ShelfViewModel.BookList.Where (m => m.Id.Value == id).FirstOrDefault ();
            if (item != null) {
                lock (Activity.ShelfViewModel.BookList) {
                    Activity.ShelfViewModel.BookList.Remove (item);
                }
            }
            BindData ();
        }

        /// <summary>
        /// In grid mode, scrolls up by one row, the shelf_rows dimension in pixels, with duration
        /// 0. In list mode, moves up one page of rows. For example, an 800 px list with 200 px rows
        /// gives 4, so first visible 10 becomes 6, and first visible 2 is clamped to 0.
        /// </summary>
        public void ScrollUp ()
        {
            if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView) {
                if (ShelfView == null) {
                    return;
                }
                if (ShelfView.ChildCount > 0) {
                    var row = Resources.GetDimensionPixelSize (Resource.Dimension.shelf_rows);
                    ShelfView.SmoothScrollBy (-row, 0);
                }
            } else
                if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView) {
                    if (ShelfListView == null) {
                        return;
                    }
                    if (ShelfListView.ChildCount > 0) {
                        // Assumes all rows are as tall as the first visible child.
                        var height = ShelfListView.MeasuredHeight / ShelfListView.GetChildAt (0).MeasuredHeight;
                        var position = Math.Max (0, ShelfListView.FirstVisiblePosition - height);
                        ShelfListView.SetSelection (position);
                    }
                }
        }

        /// <summary>
        /// Mirrors ScrollUp downward: one grid row in grid mode, or first visible position plus one
        /// page of rows in list mode.
        /// </summary>
        public void ScrollDown ()
        {
            if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.GridView) {
                if (ShelfView == null) {
                    return;
                }
                if (ShelfView.ChildCount > 0) {
                    var row = Resources.GetDimensionPixelSize (Resource.Dimension.shelf_rows);
                    ShelfView.SmoothScrollBy (row, 0);
                }
            } else
                if (Config.Instance.GuiSettings.ShelfView == ViewTypeInfo.ListView) {
                    if (ShelfListView == null) {
                        return;
                    }
                    if (ShelfListView.ChildCount > 0) {
                        var height = ShelfListView.MeasuredHeight / ShelfListView.GetChildAt (0).MeasuredHeight;
                        var position = Math.Max (0, ShelfListView.FirstVisiblePosition + height);
                        ShelfListView.SetSelection (position);
                    }
                }
        }

        /// <summary>
        /// Rebinds the shelf after sync_completed. After sync_new_book it rebinds only when the id
        /// extra names a book not yet in BookList. An intent without the id is logged and dropped.
        /// </summary>
        public class SyncReceiver:FragmentBroadcastReceiver<ShelfsFragment>
        {

            public SyncReceiver (IntPtr javaReference, JniHandleOwnership transfer)
                : base (javaReference, transfer)
            {
            }

            public SyncReceiver (ShelfsFragment fragment) : base (fragment)
            {
            }

            public override void OnReceive (Context context, Intent intent)
            {
                if (intent.Action == "sync_completed") {
                    TryExecute (fragment => fragment.BindData ());
                } else
                    if (intent.Action == "sync_new_book") {
                        var id = intent.GetLongExtra ("id", -1);
                        if (id == -1) {
                            Core.Utils.Diag.Log.Warning (this, "no id extra in book downloaded intent");
                            return;
                        }
                        TryExecute (fragment => {
                            if (fragment.Activity.ShelfViewModel.BookList.Where (b => b.Id == id).FirstOrDefault () == null)
                                fragment.BindData ();
                        });
                    }
            }
        }

        /// <summary>
        /// Tracks download broadcasts. For samples only the finished action counts, with a toast
        /// and a rebind on success. For other books it updates the matching BookList entry and then
        /// redraws the visible grid cells in place instead of rebuilding the lists.
        /// </summary>
        public class BookStatusReceiver:FragmentBroadcastReceiver<ShelfsFragment>
        {

            public BookStatusReceiver (IntPtr javaReference, JniHandleOwnership transfer)
                : base (javaReference, transfer)
            {
            }

            public BookStatusReceiver (ShelfsFragment fragment)
                : base (fragment)
            {
            }

            public override void OnReceive (Context context, Intent intent)
            {
                var id = intent.GetLongExtra ("id", -1);
                var progress = intent.GetIntExtra ("progress", 0);
                var sample = intent.GetBooleanExtra ("is_sample", false);
                var title = intent.GetStringExtra ("title");
                if (sample) {
                    switch (intent.Action) {
                    case "book_download_finished":
                        var succeed = intent.GetBooleanExtra ("succeed", false);
                        TryExecute (fragment => {
                            if (succeed) {
                                var text = string.Format (fragment.GetString (Resource.String.sampleDownloadSucceed), title);
                                Toast.MakeText (fragment.Activity.ApplicationContext, text, ToastLength.Short).Show ();
                                fragment.BindData ();
                            } else {
                                var text = string.Format (fragment.GetString (Resource.String.sampleDownloadFailed), title);
                                Toast.MakeText (fragment.Activity.ApplicationContext, text, ToastLength.Short).Show ();
                            }
                        });
                        break;
                    }
                }
                else {
                    TryExecute (fragment => {
                        // A broadcast for a book not currently on the shelf is ignored.
                        var book = fragment.Activity.ShelfViewModel.BookList.Find (x => x.Id == id);
                        if (book == null)
                            return;

                        // Locks the single item so state and progress are changed and then read
                        // for the redraw as one step.
                        lock (book) {
                            switch (intent.Action) {
                            case "book_download_started":
                                book.DownloadInProgress = true;
                                book.Progress = 0;
                                break;
                            case "book_download_finished":
                                var succeed = intent.GetBooleanExtra ("succeed", false);
                                var error = intent.GetStringExtra ("error");
                                book.DownloadInProgress = false;
                                book.Progress = succeed ? 100 : 0;
                                // success case
                                if (succeed) {
                                    var text = string.Format (fragment.GetString (Resource.String.bookDownloadSucceed), title);
                                    Toast.MakeText (fragment.Activity.ApplicationContext, text, ToastLength.Short).Show ();
                                    fragment.BindData ();
                                    // The flag is read here, before it is cleared below; the
                                    // delayed callback selects grid position 0 after 1000 ms
                                    // without reading it again.
                                    TryExecuteActivity<TabsFragmentActivity> (activity => {
                                        if (activity.ShelfViewModel.ScrollAfterDownload) {
                                            activity.Handler.PostDelayed (() => {
                                                TryExecute (frag => frag.ShelfView.SetSelection (0));
                                            }, 1000);
                                        }
                                    });
                                }
                                    // failure with error
                                else
                                    if (!string.IsNullOrEmpty (error))
                                    new OkDialogFragment (error, null, global::Android.Resource.Drawable.IcDialogInfo, global::Android.Resource.String.Ok).Show (fragment.FragmentManager, string.Empty);
                                // failure without error
                                else {
                                    var text = string.Format (fragment.GetString (Resource.String.bookDownloadFailed), title);
                                    Toast.MakeText (fragment.Activity.ApplicationContext, text, ToastLength.Short).Show ();
                                }


                                // Cleared after every finished download, whether it succeeded or
                                // failed.
                                TryExecuteActivity<TabsFragmentActivity> (activity => {
                                    activity.ShelfViewModel.ScrollAfterDownload = false;
                                });
                                break;
                            case "book_download_progress":
                                book.DownloadInProgress = true;
                                book.Progress = (int)progress;
                                break;
                            }

                            // Only grid cells are updated here; the list view shows the new state
                            // at the next BindData.
                            var view = fragment.ShelfView;
                            for (int i = view.FirstVisiblePosition; i <= view.LastVisiblePosition; i++) {
                                var item = fragment._adapter [i];
                                // Child views are indexed from the first visible position. For
                                // example, with first visible 12, item 14 is child 2.
                                var holder = view.GetChildAt (i - view.FirstVisiblePosition).GetTag (Resource.Layout.shelf_item) as ShelfAdapter.ViewHolder;
                                holder.Update (item);
                            }
                        }
                    });
                }
            }
        }
    }
}
