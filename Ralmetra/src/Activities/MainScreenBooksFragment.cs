/*
 * Shows one of three book shelves on the main screen: books the user is reading, bestsellers and
 * new releases. A switch control picks the shelf, and every change goes through LoadList. LoadList
 * clears the grid and shows the spinner, then loads the shelf on a background task. The reading
 * shelf comes from the local database, and the other two come from the catalogue through a shared
 * prefetcher. Results go back to the UI thread through ChangeShelfFinished, where a null list
 * means the download failed. Country and unlimited-access changes rebuild both search requests and
 * reload the shelf.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Controls;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync.Catalogue;
using ReactiveUI;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtocolException = Ralmetra.Core.Comm.Exceptions.ProtocolException;
using CatalogueFormatFilter = Ralmetra.Mobile.Common.CatalogueFormatFilter;
using Switch = Ralmetra.Controls.Switch;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    public class MainScreenBooksFragment : BaseFragment
    {
        public const string Tag = nameof(MainScreenBooksFragment);

        /// <summary>
        /// Static, so every instance shares it. OnResume compares it with the current culture to
        /// detect a language change and then updates it.
        /// </summary>
        private static CultureInfo _currentCulture = Localize.GetCurrentCultureInfo();

        /// <summary>
        /// Bundle key that stores the selected shelf as its int enum value across recreation.
        /// </summary>
        private const string ShelfState = "shelf";

        protected RecyclerView ItemsView
        {
            get
            {
                return View?.FindViewById<RecyclerView>(Resource.Id.mainScreenBooksItems);
            }
        }

        protected Switch SwitchButtons => View?.FindViewById<Switch>(Resource.Id.mainScreenBooksSwitchButton);

        protected ProgressBar ProgressBar => View?.FindViewById<ProgressBar>(Resource.Id.mainScreenBooksProgressBar);

        /// <summary>
        /// The values match the order in which OnActivityCreated adds the switch buttons, so a
        /// value doubles as a button index.
        /// </summary>
        internal enum MainScreenShelf
        {
            Reading = 0,
            Bestsellers = 1,
            Recent = 2
        }

        protected CustomTextView NoItems => View?.FindViewById<CustomTextView>(Resource.Id.mainScreenBooksNoItems);

        protected ViewGroup DownloadError => View?.FindViewById<ViewGroup>(Resource.Id.mainScreenBooksDownloadErrorLayout);

        protected Button RetryButton => View?.FindViewById<Button>(Resource.Id.mainScreenBooksRetryButton);

        protected TextView CannotDownloadItemsCaption => View?.FindViewById<TextView>(Resource.Id.mainScreenBooksCannotDownloadItems);

        private MainScreenShelf _currentView;

        private BookRecyclerAdapter _adapter;
        private RecyclerView.LayoutManager _layoutManager;

        private IDisposable _itemClickSubscription;

        private bool _activatedOnPause;
        private bool _destroyed;
        private IDisposable _countryChangeSubscription;
        private IDisposable _unlimitedAccessChangeSubscription;

        /// <summary>
        /// Belongs to the most recent LoadList call. Cancelling it drops the result of an older,
        /// still-running load.
        /// </summary>
        private CancellationTokenSource _loadListCancellationTokenSource;
        private object _loadListLock = new object();
        /// <summary>
        /// Shared by both catalogue shelves. DownloadShelf points it at the needed request under
        /// _fetchLock before each fetch.
        /// </summary>
        private Ralmetra.Reader.Sync.Catalogue.CatalogueInfoPrefetcher _prefetcher;
        private readonly object _fetchLock = new object();

        private bool IsTablet { get; set; }

        /// <summary>
        /// Tablets show one row of four books and phones show four rows of two, so the shelf fills
        /// the grid exactly (see ItemsInRow).
        /// </summary>
        private int BooksOnShelf => (this.IsTablet) ? 4 : 8;
        private int ItemsInRow => (this.IsTablet) ? 4 : 2;
        private SearchRequest _newSearchRequest;
        private SearchRequest _bestsellersSearchRequest;
        /// <summary>
        /// When set, DownloadShelf returns this list for the matching request instead of fetching.
        /// </summary>
        private List<BookBookshelfItem> _newBooks;
        private List<BookBookshelfItem> _bestsellerBooks;


        /// <summary>
        /// Resolved from the container on every access. The static culture field above also uses it
        /// during type initialization.
        /// </summary>
        private static ILocalize Localize => IoCContainer.Instance.Resolve<ILocalize>();
        private ICountryLocator CountryLocator => IoCContainer.Instance.Resolve<ICountryLocator>();
        private IScheduleProvider ScheduleProvider => IoCContainer.Instance.Resolve<IScheduleProvider>();
        private ISyncManager SyncManager => IoCContainer.Instance.Resolve<ISyncManager>();

        private readonly IVersionInfoRepository _versionInfoRepository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();

        public MainScreenBooksFragment()
        {
        }

        /// <summary>
        /// The JNI-handle constructor that Xamarin.Android uses when it needs a managed wrapper for
        /// an existing Java object.
        /// </summary>
        public MainScreenBooksFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Counts large and extra-large screen-size buckets as tablets. This must run before
            // InitializePrefetcher, because BooksOnShelf and the cover width depend on it.
            IsTablet = (Resources.Configuration.ScreenLayout & global::Android.Content.Res.ScreenLayout.SizeMask)
                >= global::Android.Content.Res.ScreenLayout.SizeLarge;

            this.InitializePrefetcher();
        }

        /// <summary>
        /// Rebuilds both catalogue search requests and a new prefetcher from the current screen
        /// size and settings. It is called again when the country or unlimited access changes, so
        /// the requests reflect the new state.
        /// </summary>
        private void InitializePrefetcher()
        {
            var mgr = Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<IWindowManager>();
            DisplayMetrics metrics = new DisplayMetrics();
            mgr.DefaultDisplay.GetMetrics(metrics);

            int minCoverWidth;
            if (IsTablet)
            {
                // On a 1920x1200 tablet, the longer side / 8 gives 240 and the shorter side / 4
                // gives 300. The larger value, 300, is then capped at 500.
                var tabWidth1 = Math.Max(metrics.WidthPixels, metrics.HeightPixels) / 8;
                var tabWidth2 = Math.Min(metrics.WidthPixels, metrics.HeightPixels) / 4;

                minCoverWidth = Math.Min(500, Math.Max(tabWidth1, tabWidth2));
            }
            else
            {
                // On a 1080x1920 phone, half the shorter side is 540, which the cap reduces to
                // 500.
                minCoverWidth = Math.Min(500, Math.Min(metrics.WidthPixels, metrics.HeightPixels) / 2);
            }

            // New releases are sorted by date and bestsellers by popularity. Each asks for exactly
            // one shelf's worth of books.
            _newSearchRequest = Context.Create(SortType.Date, null, null, BooksOnShelf);
            _newSearchRequest.MinCoverWidth = minCoverWidth;
            _bestsellersSearchRequest = Context.Create(SortType.Popularity, null, null, BooksOnShelf);
            _bestsellersSearchRequest.MinCoverWidth = minCoverWidth;

            if (RalmetraApplication.ShowOnlyFreeBooks)
            {
                _newSearchRequest.FreeOnly = true;
                _bestsellersSearchRequest.FreeOnly = true;
            }

            // Starts on the new-releases request. DownloadShelf switches the search before every
            // fetch, so this starting request doesn't decide which shelf loads.
            _prefetcher = new CatalogueInfoPrefetcher(1, BooksOnShelf, _newSearchRequest);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passes false for attachToRoot because the fragment manager attaches the returned
            // view itself.
            return inflater.Inflate(Resource.Layout.MainScreenBooksFragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Both subscriptions are disposed in OnDestroyView. They observe on the UI scheduler,
            // and the reload is still posted through RunOnUiThread, which is a no-op once the
            // fragment has no activity.
            _countryChangeSubscription = CountryLocator.ObserveCountryChange()
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(
                    country =>
                    {
                        InitializePrefetcher();
                        this.Activity?.RunOnUiThread(() => this.LoadList(_currentView));
                    });

            _unlimitedAccessChangeSubscription = SyncManager.ObserveUnlimitedAccessChange()
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(_ =>
                {
                    InitializePrefetcher();
                    this.Activity?.RunOnUiThread(() => this.LoadList(_currentView));
                });
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            _destroyed = false;
            // Defaults to the reading shelf only if there is at least one downloaded, recently
            // accessed book, and otherwise to new releases. A saved state then overrides this
            // choice.
            _currentView = GetCurrentlyRead().Any() ? MainScreenShelf.Reading : MainScreenShelf.Recent;
            if (savedInstanceState != null)
                _currentView = (MainScreenShelf)savedInstanceState.GetInt(ShelfState);

            // The buttons must be added in enum order (Read, Bestsellers, News). Initialize
            // selects by the enum's int value, and OnResume relabels them by index 0 to 2.
            SwitchButtons.AddButton(StringResources.SwitchButtonRead, ReadClick);

            SwitchButtons.AddButton(StringResources.SwitchButtonBestsellers, BestsellersClick);

            SwitchButtons.AddButton(StringResources.SwitchButtonNews, NewsClick);

            SwitchButtons.Initialize((int)_currentView);

            var tempTypeface = TypefaceManager.Get("DroidSerif-Bold.ttf");

            RetryButton.SetTypeface(tempTypeface, TypefaceStyle.Bold);

            RetryButton.Click += RetryButtonClick;

            if (DeviceHardwareUtils.IsInkBookFocus)
            {
                ProgressBar.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.spinner_medium);
            }

            _adapter = new BookRecyclerAdapter(this.Activity as BaseActivity);
            // Slide animation is enabled only on phones.
            _adapter.ItemSlideAnimationEnabled(!this.IsTablet);
            _adapter.SetIsTablet(this.IsTablet);
            _adapter.OnShowOpenBookError += Adapter_OnShowOpenBookError;

            // Tablets use a grid layout manager whose scrolling is disabled, so the single row
            // stays fixed. Phones use a vertical staggered grid with two columns.
            _layoutManager = (IsTablet) ?
                new ScrollDisabledGridLayoutManager(Activity, ItemsInRow, LinearLayoutManager.Vertical, false) :
                (RecyclerView.LayoutManager)new StaggeredGridLayoutManager(ItemsInRow, LinearLayoutManager.Vertical);

            ItemsView.HasFixedSize = true;
            ItemsView.SetLayoutManager(_layoutManager);
            ItemsView.SetAdapter(_adapter);

            _itemClickSubscription = _adapter.ItemClickStream.Subscribe(OnItemClicked);

            LoadList(_currentView);
        }

        /// <summary>
        /// A book whose version exists locally opens directly. Anything else opens its product
        /// page, with an adult-content confirmation first when the item requires it and the app
        /// still asks.
        /// </summary>
        private void OnItemClicked(BookBookshelfItem item)
        {
            VersionInfo book = VersionInfo.getById(item.Id);

            BaseActivity baseActivity = this.Activity as BaseActivity;

            if (book != null)
            {
                baseActivity?.OpenContent(book);
            }
            else
            {
                RalmetraApplication app = baseActivity?.ApplicationContext as RalmetraApplication;

                if (app != null && item.AdultsOnly == true && app.ConfirmAdultContent)
                {
                    DialogService.ShowAdultOnlyDialog(item.DocId).Subscribe(dialogResult =>
                    {
                        // Ticking "do not ask again" clears the app-wide flag, so later adult
                        // items open without the dialog.
                        app.ConfirmAdultContent = !dialogResult.DoNotAskAgain;
                        if (dialogResult.DialogResult == Mobile.Dialogs.DialogResult.Positive)
                        {
                            baseActivity.OpenProductPage(item.DocId, CatalogueFormatFilter.All);
                        }
                    });
                    // Returns early because the dialog callback opens the page only after a
                    // positive answer.
                    return;
                }

                baseActivity?.OpenProductPage(item.DocId, CatalogueFormatFilter.All);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt(ShelfState, (int)_currentView);

            base.OnSaveInstanceState(outState);
        }

        private void Adapter_OnShowOpenBookError(string message)
        {
            DialogService.ShowMessageDialog(message, StringResources.Ok).Subscribe();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Remembers the activation state at pause. OnResume uses it to decide whether to
            // refresh the shelf when the culture has not changed.
            _activatedOnPause = Config.Instance.IsActivated;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Reassigns every visible caption on each resume, so a language changed elsewhere in
            // the app shows up here.
            NoItems.Text = StringResources.ShelvesNoItemsToDisplay;
            CannotDownloadItemsCaption.Text = StringResources.ShelvesCannotDownloadItems;
            RetryButton.Text = StringResources.Retry;
            SwitchButtons.Buttons[0].Button.ImageButton.Text = StringResources.SwitchButtonRead;
            SwitchButtons.Buttons[1].Button.ImageButton.Text = StringResources.SwitchButtonBestsellers;
            SwitchButtons.Buttons[2].Button.ImageButton.Text = StringResources.SwitchButtonNews;

            // The comparison must happen before the static field is overwritten on the next line.
            bool cultureChanged = !_currentCulture.Equals(Localize.GetCurrentCultureInfo());

            _currentCulture = Localize.GetCurrentCultureInfo();

            // A culture change reloads the shelf. Otherwise the shelf refreshes only if the app
            // was activated when it paused.
            if (cultureChanged)
            {
                LoadList(_currentView);
            }
            else if (_activatedOnPause)
            {
                UpdateShelf();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _countryChangeSubscription.Dispose();
            _unlimitedAccessChangeSubscription.Dispose();

            // Set before the views are disposed, so ChangeShelfStarted and ChangeShelfFinished
            // ignore background loads that finish afterwards.
            _destroyed = true;
            View.DisposeGraphicObjects();

            _itemClickSubscription?.Dispose();
            _itemClickSubscription = null;

            if (_adapter != null)
            {
                _adapter.OnShowOpenBookError -= Adapter_OnShowOpenBookError;
                _adapter.Dispose();
            }
        }

        /// <summary>
        /// Runs on the UI thread because ChangeShelfStarted touches views directly. The lock
        /// serializes swapping the token source, so each call cancels exactly the previous load.
        /// </summary>
        private void LoadList(MainScreenShelf shelf, bool requestedByUser = false)
        {
            lock (_loadListLock)
            {
                ChangeShelfStarted();

                _currentView = shelf;

                if (_loadListCancellationTokenSource != null)
                {
                    _loadListCancellationTokenSource.Cancel();
                }

                _loadListCancellationTokenSource = new CancellationTokenSource();
                var token = _loadListCancellationTokenSource.Token;

                // The token keeps the task from starting if it is cancelled first. Once running,
                // the task is cancelled only through the check after loading, so a switch
                // mid-download still finishes that download but discards its result.
                Task.Factory.StartNew(() =>
                {
                    var modelItems = new List<BookBookshelfItem>();

                    switch (shelf)
                    {
                        case MainScreenShelf.Reading:
                            modelItems = GetCurrentlyRead();
                            break;
                        case MainScreenShelf.Bestsellers:
                            modelItems = DownloadShelf(_bestsellersSearchRequest, requestedByUser);
                            break;
                        case MainScreenShelf.Recent:
                            modelItems = DownloadShelf(_newSearchRequest, requestedByUser);
                            break;
                    }

                    // Without this check, a slower earlier load could overwrite the shelf the user
                    // has just switched to.
                    if (token.IsCancellationRequested)
                        return;

                    ChangeShelfFinished(modelItems);
                }, token);
            }
        }

        public void UpdateShelf()
        {
            LoadList(_currentView);
        }

        private void RetryButtonClick(object sender, EventArgs e)
        {
            // Marks the load as user-requested, so a "client too old" protocol error shows the
            // update dialog instead of failing silently.
            LoadList(_currentView, true);
        }

        private void ReadClick(object sender, EventArgs e)
        {
            LoadList(MainScreenShelf.Reading);
        }

        /// <summary>
        /// A null list shows the download-error panel and an empty list shows the "no items" text.
        /// In both cases the adapter receives an empty sequence.
        /// </summary>
        internal void ChangeShelfFinished(List<BookBookshelfItem> list)
        {
            if (_destroyed)
                return;

            this.Activity?.RunOnUiThread(() =>
            {
                // Returns without touching the UI when the view is already gone, because the
                // lookup through View then yields null.
                if (DownloadError == null)
                    return;

                DownloadError.Visibility = (list == null) ? ViewStates.Visible : ViewStates.Gone;
                NoItems.Visibility = (list != null && list.Count == 0) ? ViewStates.Visible : ViewStates.Gone;
                _adapter.UpdateItems(list ?? Enumerable.Empty<BookBookshelfItem>());
                ProgressBar.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Clears the grid and shows only the spinner, hiding both the empty and error states until
        /// ChangeShelfFinished decides which one applies.
        /// </summary>
        internal void ChangeShelfStarted()
        {
            if (_destroyed || _adapter == null)
                return;

            _adapter.UpdateItems(Enumerable.Empty<BookBookshelfItem>());
            ProgressBar.Visibility = ViewStates.Visible;
            NoItems.Visibility = ViewStates.Gone;
            DownloadError.Visibility = ViewStates.Gone;
        }

        private void BestsellersClick(object sender, System.EventArgs e)
        {
            LoadList(MainScreenShelf.Bestsellers, true);
        }

        private void NewsClick(object sender, EventArgs e)
        {
            LoadList(MainScreenShelf.Recent, true);
        }

        /// <summary>
        /// Returns at most BooksOnShelf items, or null if anything in the fetch throws. The null is
        /// what ChangeShelfFinished turns into the error panel.
        /// </summary>
        private List<BookBookshelfItem> DownloadShelf(SearchRequest request, bool requestedByUser = false)
        {
            if (request == _bestsellersSearchRequest && _bestsellerBooks != null)
            {
                return _bestsellerBooks;
            }

            if (request == _newSearchRequest && _newBooks != null)
            {
                return _newBooks;
            }

            // Serializes use of the single prefetcher, because its search and page position are
            // switched for each request.
            lock (_fetchLock)
            {
                try
                {
                    _prefetcher.UpdateSearch(request);
                    // Rewinds the shared prefetcher's page position before Next, since the same
                    // prefetcher serves both shelf requests.
                    _prefetcher.CurrentPage = -1;
                    ItemResponseNew itemResponse = _prefetcher.Next();

                    // Looks up local copies of the returned books in one query. A downloaded book
                    // can then show its read mark and progress on the remote item.
                    IEnumerable<IVersionInfo> itemsOnDevice = _versionInfoRepository.GetByIds(itemResponse.Items.Select(x => x.Id).ToList());

                    var returnList = itemResponse.Items.Select(x =>
                    {
                        IVersionInfo item = itemsOnDevice.FirstOrDefault(i => i.DocumentId == x.Id);
                        if(item == null)
                        {
                            return new BookBookshelfItem
                            {
                                RemoteCoverUrl = x.CoverUrl,
                                DocId = x.Id,
                                Title = x.Title,
                                AdultsOnly = x.AdultsOnly
                            };
                        }
                        else
                        {
                            return new BookBookshelfItem
                            {
                                RemoteCoverUrl = x.CoverUrl,
                                DocId = x.Id,
                                Title = x.Title,
                                AdultsOnly = x.AdultsOnly,
                                MarkedAsRead = item.EndDate.HasValue,
                                ReadingProgress = item.Progress
                            };
                        }
                    })
                    .Take(this.BooksOnShelf)
                    .ToList();

                    if (request == _bestsellersSearchRequest && _bestsellerBooks != null)
                    {
                        _bestsellerBooks = returnList;
                    }
                    else if (request == _newSearchRequest && _newBooks != null)
                    {
                        _newBooks = returnList;
                    }

                    return returnList;
                }
                catch (Exception ex)
                {
                    var protocolException = ex as ProtocolException;

                    // Only a user-initiated load (the retry or shelf buttons) with the
                    // ERR_CORE_TOO_OLD error shows the update dialog. Automatic reloads just show
                    // the error panel.
                    if (protocolException != null && protocolException.Error == Core.Comm.Enums.Errors.ERR_CORE_TOO_OLD && requestedByUser)
                    {
                        ActivityHelper.ShowAppUpdateRequiredDialog(this.Activity);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Builds the reading shelf from the local library only: ebooks of EPUB or PDF type, newest
        /// reading first, without manuals, paper items or platform extensions.
        /// </summary>
        private List<BookBookshelfItem> GetCurrentlyRead()
        {
            var searchArgument = new SearchArgument
            {
                Order = ItemSortOrder.DATE_READ_DESC,
                AllowEbooks = true,
                AllowPapers = false,
                OmitManuals = true,
                OmitPlatformExtension = true,
                AllowedContent = ContentType.EPUB | ContentType.PDF
            };

            var getAll = ItemSearch.FindAll(searchArgument);

            var toShow = new Dictionary<Int64, VersionInfo>();
            var itemsInShelf = 0;

            // Stops once BooksOnShelf entries have been collected. Items never opened (no
            // LastAccess) are skipped.
            foreach (VersionInfo x in getAll.Where(x => x.HasDownloadedContent()))
            {
                if (itemsInShelf == this.BooksOnShelf)
                    break;

                if (!x.LastAccess.HasValue)
                    continue;

                // An EPUB is added once per id. Items that are neither EPUB nor audio are not
                // added.
                if (x.IsEpub && !toShow.ContainsKey(x.Id))
                {
                    toShow.Add(x.Id, x);
                    itemsInShelf++;
                }
                else if (x.IsAudio)
                {
                    // An audiobook with no linked ebook appears itself. One with a downloaded
                    // linked ebook adds that ebook under the ebook's id instead, so an ebook and
                    // its audio version take a single slot.
                    if (x.LinkedEbookVersionId == null)
                    {
                        toShow.Add(x.Id, x);
                        itemsInShelf++;
                    }
                    else if (!toShow.ContainsKey(x.LinkedEbookVersionId.Value) && x.LinkedEbook != null && x.LinkedEbook.HasDownloadedContent())
                    {
                        toShow.Add(x.LinkedEbookVersionId.Value, x.LinkedEbook);
                        itemsInShelf++;
                    }
                }
            }

            return toShow.Values.Select(vi => new BookBookshelfItem
            {
                Title = vi.DocumentName,
                Id = vi.Id,
                CoverUrl = System.IO.Path.Combine(Config.Instance.DocumentFolder, vi.IconUrl.Trim('/')),
                RemoteCoverUrl = vi.CoverUrl,
                ReadingProgress = vi.Progress,
                MarkedAsRead = vi.EndDate.HasValue
            })
            .OrderByDescending(item => item.LastAccess)
            .ThenByDescending(item => item.DownloadDate)
            .Take(this.BooksOnShelf)
            .ToList();
        }
    }
}
