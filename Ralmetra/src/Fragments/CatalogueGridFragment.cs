/*
 * Shows a paged book catalogue in a grid. Pages are fetched in the background, and a footer shows
 * progress, a retry button or a no-items message. BindData stores the requested filters. Once
 * OnActivityCreated has wired the grid, adapter and scroll listener, DoBind either reuses the view
 * model's cached list or starts a search thread that resets the prefetcher and calls LoadList.
 * LoadList runs one fetch at a time on a task, appends results to ViewModel.BookList and pushes
 * them to the adapter on the UI thread, deferring the push while the grid flings. Reaching the end
 * of the grid asks for the next page, and download broadcasts are received only between OnResume
 * and OnPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Adapters.Catalogue;
using Ralmetra.AudioServices;
using Ralmetra.Controls;
using Ralmetra.Controls.GridViewHelpers;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Fragments;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Model.Catalogue;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.ViewModel;
using Square.Picasso;
using Android.Support.V4.App;
using Object = Java.Lang.Object;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    public class CatalogueGridFragment : BaseFragment
    {
        /// <summary>
        /// Lets the hosting activity track this fragment. OnAttach passes the fragment in when the
        /// activity implements the interface, and OnDetach reports the detach before the base
        /// detach runs.
        /// </summary>
        public interface ICatalogueGridAttachDeattachHandler
        {
            void OnCatalogueGridAttach(CatalogueGridFragment fragment);
            void OnCatalogueGridDetach();
        }

        public const string Tag = "CatalogueGridFragment";

        /// <summary>
        /// Page size handed to each new prefetcher in BeginSearch.
        /// </summary>
        public const int ItemsPerPage = 24;

        /// <summary>
        /// Resolved once per fragment instance and read by ReloadProgressStatusOnList to copy
        /// reading progress into the listed books.
        /// </summary>
        private readonly IVersionInfoRepository _versionInfoRepository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();

        private CatalogueAdapter _adapter;
        private EndlessScrollListener _scrollListener;
        private LinearLayout _loadingFooter;

        /// <summary>
        /// Column count and first visible position, read from the view model in OnActivityCreated.
        /// The first reuse bind in DoBind uses them to restore the scroll position, scaled for a
        /// column count that may have changed.
        /// </summary>
        private int? _lastNumColumns;
        private int? _lastFirstVisibleItem;
        /// <summary>
        /// Set by SetRetryView and cleared by SetLoadingView. While it is set, reaching the grid
        /// end loads nothing and SetReadyView leaves the footer alone, so only the retry button
        /// restarts loading.
        /// </summary>
        private bool _fetchOnRequest;
        private bool _firstBind;
        /// <summary>
        /// BindData binds only once this is set. Until then the parameters wait in _bindParams, and
        /// OnActivityCreated replays them.
        /// </summary>
        private bool _isActivityCreated;
        /// <summary>
        /// True while the grid is in a state other than Idle or TouchScroll. LoadList then sets
        /// _notifyDataSetChangedAfterScroll instead of touching the adapter.
        /// </summary>
        private bool _isScrolling;
        private bool _notifyDataSetChangedAfterScroll;
        private BookStatusReceiver _bookStatusReceiver;
        public CatalogueViewModel ViewModel;
        private CatalogueGridFragment.BindParams _bindParams;
        /// <summary>
        /// Time of the last accepted end-of-grid event, used for a one-second debounce.
        /// </summary>
        private DateTime _lastGridReachedEnd = DateTime.MinValue;
        /// <summary>
        /// The running fetch and its token source. LoadList replaces both and cancels the previous
        /// source, so a superseded fetch drops its results.
        /// </summary>
        private Task _loadListTask;
        private CancellationTokenSource _loadListCancellationTokenSrc;

        /// <summary>
        /// Each lock keeps binds, search resets or fetch starts from overlapping with their own
        /// kind. ViewModel.BookList and the prefetcher are locked directly wherever they are read
        /// or changed.
        /// </summary>
        private object _doBindLock = new object();
        private object _beginSearchLock = new object();
        private object _loadListLock = new object();

        /// <summary>
        /// Looked up from the fragment view on each access, so it is null when there is no view.
        /// The footer lookups below likewise return null until OnActivityCreated inflates the
        /// footer.
        /// </summary>
        CatalogueListView CatalogueGrid
        {
            get { return View == null ? null : View.FindViewById<CatalogueListView>(Resource.Id.catalogueGrid); }
        }

        ProgressBar Progress
        {
            get { return _loadingFooter == null ? null : _loadingFooter.FindViewById<ProgressBar>(Resource.Id.itemsProgress); }
        }

        Button RetryButton
        {
            get { return _loadingFooter == null ? null : _loadingFooter.FindViewById<Button>(Resource.Id.retryButton); }
        }

        TextView NoItems
        {
            get { return _loadingFooter == null ? null : _loadingFooter.FindViewById<TextView>(Resource.Id.noItemsTextView); }
        }

        public CatalogueGridFragment()
        {
        }

        /// <summary>
        /// Constructor used by the Xamarin runtime when it wraps an existing Java instance.
        /// </summary>
        public CatalogueGridFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Moves back by one screen. The grid height divided by the first child's height gives the
        /// step, so a 1200 px grid with 300 px children at first visible position 10 jumps to
        /// position 6. The result is clamped at 0, and nothing happens when the grid has no
        /// children.
        /// </summary>
        public void ScrollUp()
        {
            if (CatalogueGrid == null) { 
                return;
            }
            if (CatalogueGrid.ChildCount > 0)
            {
                var itemsInRow = CatalogueGrid.MeasuredHeight / CatalogueGrid.GetChildAt(0).MeasuredHeight;
                var pos = Math.Max(0, CatalogueGrid.FirstVisiblePosition - itemsInRow);
                CatalogueGrid.SetSelectionFromTop(pos, 0);
            }
        }

        /// <summary>
        /// Moves forward by one screen by putting the last visible position at the top of the grid.
        /// </summary>
        public void ScrollDown()
        {
            if (CatalogueGrid == null)
            {
                return;
            }
            var pos = Math.Max(0, CatalogueGrid.LastVisiblePosition);
            CatalogueGrid.SetSelectionFromTop(pos, 0);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Reset here so SetLoadingView and SetRetryView run their UI updates for the new view.
            _isViewDestroyed = false;
            return inflater.Inflate(Resource.Layout.CatalogueGridFragment, container, false);
        }

        /// <summary>
        /// Added to ReachedEnd by SetReadyView and by DoBind's reuse path, and removed while a page
        /// loads. It requests the next page when the view model reports more items than are loaded.
        /// Events during a retry state, or within one second of the previous accepted event, are
        /// ignored. LoadList also drops the call while a fetch is still running, because
        /// cancelCurrent is false.
        /// </summary>
        public void CatalogueGridReachedEnd(object sender, EventArgs e)
        {
            if (_fetchOnRequest)
            {
                return;
            }

            if ((DateTime.Now - _lastGridReachedEnd).TotalSeconds < 1)
            {
                return;
            }

            _lastGridReachedEnd = DateTime.Now;

            var totalItems = ViewModel.TotalItems;
            if (totalItems > ViewModel.BookList.Count)
            {
                LoadList(ViewModel.Prefetcher, false);
            }
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);

            if (activity is ICatalogueGridAttachDeattachHandler)
            {
                (activity as ICatalogueGridAttachDeattachHandler).OnCatalogueGridAttach(this);
            }
        }

        public override void OnDetach()
        {
            if (Activity is ICatalogueGridAttachDeattachHandler)
            {
                (Activity as ICatalogueGridAttachDeattachHandler).OnCatalogueGridDetach();
            }

            base.OnDetach();
        }

        public override void OnActivityCreated(Bundle bundle)
        {
            base.OnActivityCreated(bundle);

            // Marks the next reuse bind as the one that restores the saved scroll position.
            _firstBind = true;

            // The view model is taken from the host activity, cast to TabsFragmentActivity, so
            // cached results and the scroll position outlast this fragment's view.
            ViewModel = (Activity as TabsFragmentActivity).CatalogueGridViewModel;
            _lastNumColumns = ViewModel.NumColumns;
            _lastFirstVisibleItem = ViewModel.FirstVisibileItemId;

            _scrollListener = new EndlessScrollListener();
            _scrollListener.Scrolled += CatalogueGridScrolled;
            _scrollListener.StateChanged += CatalogueGridStateChanged;

            // Scrolled and StateChanged stay subscribed for the life of the view. ReachedEnd is
            // added and removed by the load states instead.
            CatalogueGrid.SetOnScrollListener(_scrollListener);

            var inflater = (LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService);
            // Inflated without a parent and added as the grid footer, so the loading, retry and
            // empty states appear below the last row.
            _loadingFooter = (LinearLayout)inflater.Inflate(Resource.Layout.CatalogueGridLoadingFooter, null, false);

            CatalogueGrid.AddFooterView(_loadingFooter);

            if (DeviceHardwareUtils.IsInkBookFocus)
            {
                // On the device flagged by DeviceHardwareUtils, the progress bar gets a different
                // indeterminate drawable.
                Progress.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.IRadialHorizontalProgressBar);
            }

            var typeface = TypefaceManager.Get("DroidSerif-Bold.ttf");
            RetryButton.SetTypeface(typeface, TypefaceStyle.Bold);
            RetryButton.Click += RetryButton_Click;

            _adapter = new CatalogueAdapter(Activity as BaseActivity, CatalogueGrid);
            _adapter.ItemClick += ItemClick;
            CatalogueGrid.Adapter = _adapter;
            // Stores the grid's actual column count, so a later OnActivityCreated can compare it
            // with the saved one.
            ViewModel.NumColumns = CatalogueGrid.NumColumns;

            _bookStatusReceiver = new BookStatusReceiver(this);

            _isActivityCreated = true;

            // Replays a BindData call that arrived before the activity was ready.
            if (_bindParams != null)
            {
                DoBind(_bindParams);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Registered here and unregistered in OnPause, so the receiver sees download-finished
            // broadcasts only while the fragment is resumed.
            var filter = new IntentFilter("book_download_finished");

            Activity.RegisterReceiver(_bookStatusReceiver, filter);

            NoItems.Text = StringResources.CatalogueNoItemsToDisplay;
            RetryButton.Text = StringResources.Retry;

            // Reading progress may have changed while paused. It is reloaded on the task pool, and
            // the grid is redrawn on the UI scheduler.
            ReloadProgressStatusOnList().SubscribeOn(ScheduleProvider.TaskPool).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(_ =>
            {
                RefreshList();
            });
        }

        /// <summary>
        /// Emits one value, then completes, after copying Progress and the read flag from the
        /// version repository into the matching BookList items. The read flag is set when EndDate
        /// has a value. The whole pass holds the BookList lock, so LoadList cannot append
        /// meanwhile. Repository entries whose id is not in the list are skipped.
        /// </summary>
        private IObservable<Unit> ReloadProgressStatusOnList()
        {
            return Observable.Create<Unit>(obs =>
              {
                  lock (ViewModel.BookList)
                  {
                      var versionDictionary = _versionInfoRepository.GetByIds(ViewModel.BookList.Select(x => x.Description.Id).ToList()).ToList();
                      foreach (var item in versionDictionary)
                      {
                          var currentBookIndex = ViewModel.BookList.FindIndex(x => x.Description.Id == item.DocumentId);
                          if (currentBookIndex < 0)
                          {
                              continue;
                          }
                          ViewModel.BookList[currentBookIndex].Progress = item.Progress;
                          ViewModel.BookList[currentBookIndex].MarkedAsRead = item.EndDate.HasValue;
                      }
                  }
                  obs.OnNext(Unit.Default);
                  obs.OnCompleted();
                  return Disposable.Empty;
              }
            );
        }

        public override void OnPause()
        {
            base.OnPause();
            Activity.UnregisterReceiver(_bookStatusReceiver);
        }

        void ItemClick(object sender, CatalogueAdapter.ItemClickEventArgs e)
        {
            // A tap while the adult-content dialog is already shown is ignored, so no second
            // dialog opens.
            if (Activity.SupportFragmentManager.FindFragmentByTag("AdultOnlyDialogFragment") != null)
            {
                return;
            }

            UseApplicationContext<RalmetraApplication>(app =>
            {
                var activity = Activity as BaseActivity;

                // Adult-only items ask for confirmation while the application's
                // ConfirmAdultContent is set. Ticking do-not-ask-again clears it, so later taps
                // open the page directly. After a positive answer the product page opens without
                // the format filter, unlike the direct path below.
                if (e.AdultsOnly && app.ConfirmAdultContent)
                {
                    DialogService.ShowAdultOnlyDialog(e.ItemId).Subscribe(dialogResult =>
                        {
                            app.ConfirmAdultContent = !dialogResult.DoNotAskAgain;
                            if (dialogResult.DialogResult == Mobile.Dialogs.DialogResult.Positive)
                            {
                                activity?.OpenProductPage(e.ItemId);
                            }
                        }
                    );
                }
                else
                {
                    activity?.OpenProductPage(e.ItemId, ViewModel.FormatFilter);
                }
            }
            );
        }

        public override void OnDestroyView()
        {
            // The adapter is detached from the grid before base teardown. The handlers and adapter
            // released below are all recreated by OnActivityCreated.
            if (CatalogueGrid != null)
            {
                CatalogueGrid.Adapter = null;
            }

            base.OnDestroyView();

            _scrollListener.StateChanged -= CatalogueGridStateChanged;
            _scrollListener.Scrolled -= CatalogueGridScrolled;
            _scrollListener.ReachedEnd -= CatalogueGridReachedEnd;

            RetryButton.Click -= RetryButton_Click;

            if (_adapter != null)
            {
                _adapter.Dispose();
                _adapter = null;
            }
        }

        /// <summary>
        /// Reachable only while the retry footer shows. It swaps in the spinner and restarts the
        /// fetch, cancelling any running one. The call is marked as user requested, so protocol
        /// error 519 can open the update dialog.
        /// </summary>
        private void RetryButton_Click(object sender, EventArgs e)
        {
            RetryButton.Visibility = ViewStates.Gone;
            Progress.Visibility = ViewStates.Visible;
            LoadList(ViewModel.Prefetcher, true, true);
        }

        /// <summary>
        /// Saves the scroll position in the view model so DoBind can restore it on a later bind.
        /// </summary>
        private void CatalogueGridScrolled(object sender, EndlessScrollListener.ScrolledEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.FirstVisibileItemId = e.FirstVisibleItem;
            }
        }

        /// <summary>
        /// Idle and TouchScroll count as not scrolling. Any other state pauses Picasso requests
        /// tagged with the adapter and sets _isScrolling. When the grid returns to idle or touch
        /// scroll after a fetch finished mid-fling, the deferred list push runs 300 ms later, but
        /// only if scrolling has not started again. Image requests are resumed at the same time.
        /// </summary>
        private void CatalogueGridStateChanged(object sender, ScrollState state)
        {
            if (state == ScrollState.Idle || state == ScrollState.TouchScroll)
            {
                if (_notifyDataSetChangedAfterScroll)
                {
                    using (var timerHandler = new Handler())
                    {
                        timerHandler.PostDelayed(() =>
                        {
                            if (!_isScrolling)
                            {
                                var unlimitedState = Config.Instance.GetCurrentUnlimitedState();

                                _adapter?.SetList(ViewModel.BookList, unlimitedState.IsLibrary);
                                _adapter?.NotifyDataSetChanged();
                                SetReadyView();
                                _notifyDataSetChangedAfterScroll = false;
                            }
                        }, 300);
                    }
                }

                Picasso.With(Activity).ResumeTag(_adapter);
            }
            else
            {
                Picasso.With(Activity).PauseTag(_adapter);
            }

            _isScrolling = state != ScrollState.Idle && state != ScrollState.TouchScroll;
        }

        /// <summary>
        /// Always records the parameters but binds only after OnActivityCreated. It returns false
        /// before then or when DoBind refuses. OnActivityCreated later binds with the latest
        /// recorded parameters.
        /// </summary>
        public bool BindData(SortType sortType, CatalogueFormatFilter formatFilter, bool unlimitedOnly, string searchText = null, long? genreId = null, bool force = false, AudioContentFilter audioContentFilter = AudioContentFilter.Any)
        {
            Log.Verbose(Tag, $"BindData isActivityCreated={_isActivityCreated}");

            _bindParams = new CatalogueGridFragment.BindParams(sortType, searchText, genreId, force, audioContentFilter, formatFilter, unlimitedOnly);

            return _isActivityCreated && DoBind(_bindParams);
        }

        /// <summary>
        /// Returns false when the activity is gone or finishing, or the adapter is not set up.
        /// Otherwise it shows the loading footer, scrolls to the top, and either starts a fresh
        /// search or reuses the cached BookList. It then stores the new parameters on the view
        /// model, so the next call compares against them.
        /// </summary>
        private bool DoBind(BindParams bindParams)
        {
            Log.Verbose(Tag, $"DoBind Activity {Activity != null} IsFinishing={Activity != null && Activity.IsFinishing} adapter={_adapter != null}");

            lock (_doBindLock)
            {
                if (Activity == null || Activity.IsFinishing || _adapter == null)
                {
                    return false;
                }

                // Paging stays off until a ready state adds the handler back, so no page load
                // starts while the list is being replaced.
                _scrollListener.ReachedEnd -= CatalogueGridReachedEnd;

                _loadingFooter.Visibility = ViewStates.Visible;
                RetryButton.Visibility = ViewStates.Gone;
                Progress.Visibility = ViewStates.Visible;

                CatalogueGrid.ScrollTo(0, 0);

                ViewModel.SearchText = bindParams.SearchText;

                // A new search runs when forced, when the list is null or empty, or when sort,
                // genre, audio filter, format filter, unlimited flag or user brand differ from the
                // view model's stored values.
                if (bindParams.Force || ViewModel.CurrentSortType != bindParams.SortType
                    || ViewModel.SelectedCategoryId != bindParams.GenreId
                    || ViewModel.BookList == null
                    || ViewModel.BookList.Count <= 0
                    || ViewModel.AudioContentFilter != bindParams.AudioContentFilter
                    || ViewModel.FormatFilter != bindParams.FormatFilter
                    || ViewModel.UnlimitedOnly != bindParams.UnlimitedOnly
                    || ViewModel.UserBrand != bindParams.UserBrand)
                {
                    Log.Verbose(Tag, "Fetching book list");

                    var unlimitedState = Config.Instance.GetCurrentUnlimitedState();

                    // Clears the grid at once. The prefetcher reset and fetch start then run on a
                    // separate thread, off the UI thread.
                    _adapter.SetList(null, unlimitedState.IsLibrary);
                    var thread = new Thread(() => BeginSearch(CreateSearchRequest(bindParams)))
                    {
                        Name = "SearchThread"
                    };
                    thread.Start();
                }
                else
                {
                    Log.Verbose(Tag, "Reloading book list");
                    lock (ViewModel.BookList)
                    {
                        var unlimitedState = Config.Instance.GetCurrentUnlimitedState();

                        _adapter.SetList(ViewModel.BookList, unlimitedState.IsLibrary);
                    }
                    // Restores the saved position only on the first bind after activity creation,
                    // two seconds later. The saved index is scaled by old over new column count.
                    // For example, 3 columns at position 12, now shown in 4 columns, gives (3 / 4)
                    // * 12 = 9.
                    CatalogueGrid.PostDelayed(() =>
                    {
                        if (CatalogueGrid != null && _lastNumColumns != null && _lastFirstVisibleItem != null && _firstBind)
                        {
                            var fvi = (int)((float)_lastNumColumns.Value / CatalogueGrid.NumColumns * _lastFirstVisibleItem.Value);
                            CatalogueGrid.SetSelectionFromTop(fvi, 0);
                            _firstBind = false;
                        }
                    }, 2000);
                    // A reused list may be incomplete, so paging is reattached and the next page
                    // is loaded when TotalItems exceeds the loaded count. A null TotalItems does
                    // not compare as greater, so it goes straight to the ready state.
                    _scrollListener.ReachedEnd += CatalogueGridReachedEnd;
                    var totalItems = ViewModel.TotalItems;
                    var bookCount = ViewModel.BookList.Count;
                    if (totalItems > bookCount)
                        LoadList(ViewModel.Prefetcher, false);
                    else
                        SetReadyView();
                }

                ViewModel.AudioContentFilter = bindParams.AudioContentFilter;
                ViewModel.CurrentSortType = bindParams.SortType;
                ViewModel.SelectedCategoryId = bindParams.GenreId;
                ViewModel.FormatFilter = bindParams.FormatFilter;
                ViewModel.UserBrand = bindParams.UserBrand;

                return true;
            }
        }

        /// <summary>
        /// Builds the first-page request from the bind parameters plus the configured country,
        /// locale and user name and the native library's supported formats. FreeOnly stays null
        /// except in two cases. A GenreId of -10 or the application's ShowOnlyFreeBooks sets it
        /// true and drops the genre. A date-sorted listing with no genre and a blank search sets it
        /// false.
        /// </summary>
        private SearchRequest CreateSearchRequest(BindParams bindParams)
        {
            bool? freeOnly = null;
            bool isFreeCategory = (bindParams.GenreId.HasValue && bindParams.GenreId.Value == -10) || RalmetraApplication.ShowOnlyFreeBooks;

            if (isFreeCategory)
            {
                freeOnly = true;
            }
            else if (!bindParams.GenreId.HasValue && bindParams.SortType == SortType.Date && string.IsNullOrWhiteSpace(bindParams.SearchText))
            {
                freeOnly = false;
            }

            SearchRequest request = null;
            this.UseApplicationContext<RalmetraApplication>(app => {
                request = new SearchRequest(CatalogueConsts.CatalogueHost)
                {
                    Category = CategoryFilter.Both,
                    IsColor = true,
                    LanFilter = Config.Instance.Country,
                    LanLocale = Config.Instance.LanLocale,
                    UserName = Config.Instance.UserName,
                    Sort = bindParams.SortType,
                    Pattern = bindParams.SearchText,
                    GenreId = isFreeCategory ? null : bindParams.GenreId,
                    AcceptedFormats = Reader.Native.Platform.Instance.NativeLib.SupportedFormats,
                    AcceptsHybrid = Reader.Native.Platform.Instance.NativeLib.SupportsHybridIssues,
                    Limit = 18,
                    Offset = 0,
                    FreeOnly = freeOnly,
                    MinCoverWidth = Resources.GetDimensionPixelSize(Resource.Dimension.coverWidth),
                    OnlyUnlimited = bindParams.UnlimitedOnly,
                    IgnoreUnlimitedState = !bindParams.UnlimitedOnly
                };

                // The format filter then overrides the native formats. All and Ebooks both request
                // EPUB, Audiobooks requests AUDIO, and Synchrobooks requests EPUB restricted to
                // TtsOnly audio. Any other value keeps the native list and sets no AudioFilter
                // here.
                switch (bindParams.FormatFilter)
                {

                    case CatalogueFormatFilter.All:
                    case CatalogueFormatFilter.Ebooks:
                        request.AcceptedFormats = Core.Comm.Enums.FileFormat.EPUB;
                        request.AudioFilter = AudioContentFilter.Any;
                        break;

                    case CatalogueFormatFilter.Audiobooks:
                        request.AcceptedFormats = Core.Comm.Enums.FileFormat.AUDIO;
                        request.AudioFilter = AudioContentFilter.Any;
                        break;

                    case CatalogueFormatFilter.Synchrobooks:
                        request.AcceptedFormats = Core.Comm.Enums.FileFormat.EPUB;
                        request.AudioFilter = AudioContentFilter.TtsOnly;
                        break;
                }
            }
            );

            return request;
        }

        /// <summary>
        /// Runs on the search thread. Under its lock it installs a new prefetcher for the request,
        /// empties BookList, and clears the saved position, page and total. It then starts the
        /// first fetch with cancelCurrent set, so a fetch for the old request is cancelled.
        /// </summary>
        private void BeginSearch(SearchRequest searchReq)
        {
            lock (_beginSearchLock)
            {
                if (ViewModel == null)
                {
                    // Fragment destroyed by the UI
                    return;
                }

                ViewModel.Prefetcher = new CatalogueInfoPrefetcher(1, ItemsPerPage, searchReq) {CurrentPage = -1};

                lock (ViewModel.BookList)
                {
                    ViewModel.BookList.Clear();
                }

                ViewModel.FirstVisibileItemId = null;
                ViewModel.CurrentPrefetcherPage = -1;
                ViewModel.CurrentPrefetcherRequest = searchReq;
                ViewModel.TotalItems = null;

                LoadList(ViewModel.Prefetcher, true);
            }
        }

        // Loading data, layout progress bar visible
        public void SetLoadingView()
        {
            // Cleared even when the view is gone, so a later ready state is not blocked by an old
            // retry.
            _fetchOnRequest = false;

            if (_isViewDestroyed)
            {
                return;
            }

            Activity.RunOnUiThread(() =>
                {
                    // Paging is off while a page loads; SetReadyView adds the handler back.
                    _scrollListener.ReachedEnd -= CatalogueGridReachedEnd;

                    _loadingFooter.Visibility = ViewStates.Visible;
                    RetryButton.Visibility = ViewStates.Gone;
                    NoItems.Visibility = ViewStates.Gone;
                    Progress.Visibility = ViewStates.Visible;
                }
            );
        }

        // Data loaded, layout progress bar hidden
        public void SetReadyView()
        {
            // Skipped while the activity is finishing. On API 11 and later, where
            // IsChangingConfigurations exists, it is also skipped while the activity is being
            // recreated for a configuration change.
            if (Activity == null || Activity.IsFinishing)
            {
                return;
            }

            if ((int)Build.VERSION.SdkInt >= 11 && Activity.IsChangingConfigurations)
            {
                return;
            }

            Activity.RunOnUiThread(() =>
                {
                    // A pending retry keeps its footer. Otherwise the spinner hides, and the
                    // footer stays visible only to show the no-items message, which appears when
                    // TotalItems is null or zero. With no genre, TtsOnly audio and an empty
                    // search, the message says audiobooks are unavailable in the country.
                    if (!_fetchOnRequest && _loadingFooter != null && ViewModel != null)
                    {
                        Progress.Visibility = ViewStates.Gone;
                        NoItems.Text = _bindParams.GenreId == null && _bindParams.AudioContentFilter == AudioContentFilter.TtsOnly && string.IsNullOrEmpty(_bindParams.SearchText) ? StringResources.CatalogueAudiobooksNotAvailableInYourCountry : StringResources.CatalogueNoItemsToDisplay;
                        NoItems.Visibility = ViewModel.TotalItems.HasValue && ViewModel.TotalItems != 0 ? ViewStates.Gone : ViewStates.Visible;
                        _loadingFooter.Visibility = NoItems.Visibility;
                    }

                    // Paging is reattached even during a retry; CatalogueGridReachedEnd ignores it
                    // then.
                    _scrollListener.ReachedEnd += CatalogueGridReachedEnd;
                }
            );
        }

        // Error loading data, retry loading
        public void SetRetryView()
        {
            // Set before the view check, so CatalogueGridReachedEnd and SetReadyView stop acting
            // until the next SetLoadingView.
            _fetchOnRequest = true;

            if (_isViewDestroyed)
            {
                return;
            }

            Activity.RunOnUiThread(() =>
                {
                    _loadingFooter.Visibility = ViewStates.Visible;
                    Progress.Visibility = ViewStates.Gone;
                    RetryButton.Visibility = ViewStates.Visible;
                    NoItems.Visibility = ViewStates.Gone;
                }
            );
        }

        /// <summary>
        /// Fetches the prefetcher's next page on a task. Without cancelCurrent the call is dropped
        /// while a fetch is running. With it, the previous token is cancelled, so that fetch
        /// discards its results when it finishes. The token also keeps the task from starting if it
        /// is cancelled first.
        /// </summary>
        private void LoadList(CatalogueInfoPrefetcher prefetcher, bool cancelCurrent, bool requestedByUser = false)
        {
            lock (_loadListLock)
            {
                if (!cancelCurrent && _loadListTask != null && !_loadListTask.IsCompleted)
                {
                    return;
                }

                _loadListCancellationTokenSrc?.Cancel();

                var tokenSrc = _loadListCancellationTokenSrc = new CancellationTokenSource();

                _loadListTask = Task.Factory.StartNew(() =>
                {
                    Activity?.RunOnUiThread(() => SetLoadingView());

                    var itemsCollection = new List<Core.Comm.Packets.Responses.Catalogue.New.ItemDescriptionNew>();
                    var res = true;
                    int? totalItems = null;
                    bool endReached = false;

                    try
                    {
                        Core.Comm.Packets.Responses.Catalogue.New.ItemResponseNew resp = null;
                        // The prefetcher is shared between fetch tasks, so Next runs under its
                        // lock. A null response is treated as the end of the pages.
                        lock (prefetcher)
                        {
                            resp = prefetcher.Next();
                        }
                        if (resp != null)
                        {
                            lock (resp)
                            {
                                totalItems = resp.TotalItemCount;
                                if (resp.ItemCount > 0)
                                {
                                    lock (itemsCollection)
                                    {
                                        itemsCollection.AddRange(resp.Items.ToList());
                                    }
                                }
                            }
                        }
                        else
                        {
                            endReached = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        var e = ex as Core.Comm.Exceptions.ProtocolException;
                        if (e != null && (int)e.Error == 519 && requestedByUser)
                        {
                            ActivityHelper.ShowAppUpdateRequiredDialog(Activity);
                        }
                        res = false;
                    }

                    // A newer LoadList call cancelled this token, so these results belong to an
                    // old request and are dropped.
                    if (tokenSrc.IsCancellationRequested)
                    {
                        return;
                    }

                    if (res)
                    {
                        lock (ViewModel.BookList)
                        {
                            // At the end, TotalItems and the list are left as they are and only
                            // the adapter is refreshed. New descriptions start unread with zero
                            // progress until ReloadProgressStatusOnList fills them in.
                            if (!endReached)
                            {
                                ViewModel.TotalItems = totalItems;
                                ViewModel.BookList.AddRange(itemsCollection.Select(b => new CatalogueItem() { Description = b, MarkedAsRead = false, Progress = 0 }));
                            }
                            if (Activity != null && _adapter != null)
                            {
                                // During a fling the adapter is not touched;
                                // CatalogueGridStateChanged pushes the list once scrolling stops.
                                if (_isScrolling)
                                {
                                    _notifyDataSetChangedAfterScroll = true;
                                    return;
                                }
                                
                                // Read once into a local, because the fragment can detach between
                                // the check above and the UI call.
                                var activity = Activity;
                                if (activity == null)
                                {
                                    return;
                                }

                                // SetList runs on the UI thread. The grid redraws and the footer
                                // becomes ready only after progress values have been copied in.
                                activity.RunOnUiThread(() =>
                                {
                                    var unlimitedState = Config.Instance.GetCurrentUnlimitedState();

                                    _adapter?.SetList(ViewModel.BookList, unlimitedState.IsLibrary);

                                    ReloadProgressStatusOnList().SubscribeOn(ScheduleProvider.TaskPool).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(_ =>
                                    {
                                        RefreshList();
                                        SetReadyView();
                                    });
                                });
                            }
                        }
                    }
                    else
                    {
                        var activity = Activity;
                        if (activity == null)
                        {
                            return;
                        }
                        // Any failed fetch switches the footer to the retry button.
                        activity.RunOnUiThread(SetRetryView);
                    }
                }, tokenSrc.Token);
            }
        }

        /// <summary>
        /// Redraws the grid from the list the adapter already holds, without fetching.
        /// </summary>
        public void RefreshList()
        {
            _adapter?.NotifyDataSetChanged();
        }

        /// <summary>
        /// Snapshot of one BindData call. UserBrand is read from Config when the snapshot is
        /// created, so a changed brand makes DoBind search again.
        /// </summary>
        private class BindParams
        {
            public SortType SortType { get; private set; }
            public string SearchText { get; private set; }
            public long? GenreId { get; private set; }
            public bool Force { get; private set; }
            public AudioContentFilter AudioContentFilter { get; private set; }
            public CatalogueFormatFilter FormatFilter { get; }
            public bool UnlimitedOnly { get; private set; }
            public string UserBrand { get; }

            public BindParams(SortType sortType, string searchText, long? genreId, bool force, AudioContentFilter audioContentFilter, CatalogueFormatFilter formatFilter, bool unlimitedOnly)
            {
                SortType = sortType;
                SearchText = searchText;
                GenreId = genreId;
                Force = force;
                AudioContentFilter = audioContentFilter;
                FormatFilter = formatFilter;
                UnlimitedOnly = unlimitedOnly;
                UserBrand = Config.Instance.UserBrand;
            }
        }
    }
}
