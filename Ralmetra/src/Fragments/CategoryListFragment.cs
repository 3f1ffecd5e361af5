/*
 * Shows the catalogue's genre categories in a list with a search box that filters the adapter by
 * pattern. Genres are fetched on a background task through a blocking prefetcher, kept in a static
 * lock-guarded list shared by all instances, copied onto the application object, and pushed to the
 * adapter on the UI thread. A load runs on every resume, on a retry click and on every
 * unlimited-access change reported by the sync manager. Views are inflated and the subscription
 * made in OnCreateView, handlers are wired in OnActivityCreated, and both are undone in
 * OnDestroyView. Clicking a row passes its genre id to the hosting activity's command handler.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.AudioServices;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync.Catalogue;
using Button = global::Android.Widget.Button;
using ImageButton = global::Android.Widget.ImageButton;
using ListView = global::Android.Widget.ListView;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    /// <summary>
    /// Implementing the editor-action listener lets the IME action in the search field trigger
    /// filtering through OnEditorAction.
    /// </summary>
    public class CategoryListFragment : BaseFragment, TextView.IOnEditorActionListener
    {
        public const string Tag = "CategoryListFragment";

        /// <summary>
        /// Created in OnCreateView and disposed in OnDestroyView, so it lives exactly as long as
        /// the inflated view.
        /// </summary>
        private IDisposable _unlimitedAccessChangeSubscription;

        /// <summary>
        /// These lookups run again on every access and are not cached; each returns null while View
        /// is null, which is why most call sites use the null-conditional operator.
        /// </summary>
        private ListView ListView => View?.FindViewById<ListView>(global::Android.Resource.Id.List);
        private ImageButton CloseSearchButton => View?.FindViewById<ImageButton>(Resource.Id.CloseSearchButton);
        private ImageButton ExpandedSearchButton => View?.FindViewById<ImageButton>(Resource.Id.ExtandedSearchButton);
        private EditText SearchEditText => View?.FindViewById<EditText>(Resource.Id.SearchEditText);
        private ViewGroup DownloadError => View?.FindViewById<ViewGroup>(Resource.Id.DownloadErrorPlaceHolder);
        private Button RetryButton => View?.FindViewById<Button>(Resource.Id.RetryButton);
        private ProgressBar ProgressBar => View?.FindViewById<ProgressBar>(Resource.Id.ProgressBarViev);
        private TextView CannotDownloadCategoriesCaption => View?.FindViewById<TextView>(Resource.Id.CannotDownloadCategories);

        /// <summary>
        /// Static, so the last loaded list outlives this fragment instance; LoadGenres shows it
        /// straight away while a new fetch runs.
        /// </summary>
        private static List<GenreCountData> _items = new List<GenreCountData>();

        private Ralmetra.Android.Eink.Adapters.Catalogue.GenreListAdapter _adapter = null;
        private Activities.Interfaces.ICategoryListCommandHandler _cmdHandler = null;
        /// <summary>
        /// The lock guards only reading and swapping the list reference. The shown code always
        /// assigns a new list rather than mutating the current one.
        /// </summary>
        private static object _itemsLock = new object();

        private static List<GenreCountData> Items
        {
            get
            {
                lock (_itemsLock)
                {
                    return _items;
                }
            }
            set
            {
                lock (_itemsLock)
                {
                    _items = value;
                }
            }
        }

        /// <summary>
        /// Resolved from the IoC container on every access rather than stored.
        /// </summary>
        private IScheduleProvider ScheduleProvider => Mobile.IoC.IoCContainer.Instance.Resolve<IScheduleProvider>();
        private ISyncManager SyncManager => Mobile.IoC.IoCContainer.Instance.Resolve<ISyncManager>();

        public CategoryListFragment()
        {

        }

        public CategoryListFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override void OnAttach(global::Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The as-cast leaves the handler null when the activity does not implement the
            // command-handler interface.
            _cmdHandler = activity as Activities.Interfaces.ICategoryListCommandHandler;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Cleared so the fragment keeps no reference to an activity it has left.
            _cmdHandler = null;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.CategoryList, container, false);
            view.FixRepeatsInLayerBackground();

            // Reloads pass requestedByUser false, so an automatic reload never opens the
            // update-required dialog. ObserveOn runs the callback on the UI scheduler.
            _unlimitedAccessChangeSubscription = SyncManager.ObserveUnlimitedAccessChange()
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(_ => LoadGenres(requestedByUser: false));

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            _unlimitedAccessChangeSubscription?.Dispose();
            SearchEditText.SetOnEditorActionListener(null);
            ListView.ItemClick -= ListView_ItemClick;
            CloseSearchButton.Click -= CloseSearchButtonClick;
            RetryButton.Click -= RetryButton_Click;
            SearchEditText.AfterTextChanged -= SearchEditText_AfterTextChanged;
            // Disposed and nulled here; OnActivityCreated builds a fresh adapter for the next
            // view.
            _adapter?.Dispose();
            _adapter = null;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The adapter needs the activity as context, so it is created here rather than in
            // OnCreateView.
            _adapter = new Android.Eink.Adapters.Catalogue.GenreListAdapter(Activity);

            // The root view starts hidden and is revealed by View.Show() in AnimationShowStart.
            View.Visibility = ViewStates.Gone;

            if (ListView != null)
            {
                ListView.ItemClick += ListView_ItemClick;
                ListView.Adapter = _adapter;
            }

            if (CloseSearchButton != null)
            {
                CloseSearchButton.Click += CloseSearchButtonClick;
            }

            if (ExpandedSearchButton != null)
            {
                ExpandedSearchButton.Click += ExpandedSearchButtonClick;
            }

            if (SearchEditText != null)
            {
                // Setting Done as the IME action makes the keyboard action reach OnEditorAction
                // below.
                SearchEditText.ImeOptions = ImeAction.Done;
                SearchEditText.SetOnEditorActionListener(this);
                SearchEditText.AfterTextChanged += SearchEditText_AfterTextChanged;
            }

            if (RetryButton != null)
            {
                Typeface font = TypefaceManager.Get("DroidSerif-Bold.ttf");
                RetryButton.SetTypeface(font, TypefaceStyle.Bold);
                RetryButton.Click += RetryButton_Click;
            }

            // Only InkBook Focus hardware gets the custom indeterminate drawable; other devices
            // keep the layout's default.
            if (ProgressBar != null &&
                DeviceHardwareUtils.IsInkBookFocus)
            {
                ProgressBar.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.inkbook_progress);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Captions are reassigned and genres reloaded on every resume, not only on first
            // display.
            RetryButton.Text = StringResources.Retry;
            CannotDownloadCategoriesCaption.Text = StringResources.CannotDownloadCategories;

            LoadGenres(requestedByUser: false);
        }

        private void RetryButton_Click(object sender, EventArgs e)
        {
            LoadGenres(requestedByUser: true);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The clicked position is resolved through the adapter, so with a filter active it
            // maps to the filtered row, not to the full list.
            var item = _adapter.GetItem(e.Position);
            _cmdHandler.CategoryListSelectionChange(item.GenreId);
            (Activity.Application as RalmetraApplication).GASendEvent("Catalogue", "Category", item.GenreName);
        }

        private void SearchEditText_AfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
        {
            // Filters live on each edit; OnEditorAction and the expanded-search button reapply the
            // same filter.
            _adapter.FilterUsingPattern(SearchEditText.Text);
        }

        public void StartShowAnimation()
        {

        }

        public void StartHideAnimation()
        {

        }

        private void AnimationShowStart(object sender, global::Android.Views.Animations.Animation.AnimationStartEventArgs e)
        {
            Log.Verbose(this, nameof(AnimationShowStart));
            View?.Show();
        }

        private void AnimationShowEnd(object sender, global::Android.Views.Animations.Animation.AnimationEndEventArgs e)
        {
            _cmdHandler.CategoryListShown();
        }

        private void AnimationHideEnd(object sender, global::Android.Views.Animations.Animation.AnimationEndEventArgs e)
        {
            _cmdHandler.CategoryListHidden();
        }

        private void CloseSearchButtonClick(object sender, EventArgs e)
        {
            // Setting the text also raises AfterTextChanged, which filters by the new empty text;
            // the explicit call then applies the same empty pattern.
            SearchEditText.Text = string.Empty;
            _adapter.FilterUsingPattern("");
        }

        public bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            FilterCategories(SearchEditText.Text);
            // Returns true for any action id, not only Done, so the editor action is always
            // consumed.
            return true;
        }

        private void ExpandedSearchButtonClick(object sender, EventArgs e)
        {
            // With an empty field this click does nothing, so it cannot clear an active filter;
            // clearing goes through CloseSearchButtonClick.
            if (!string.IsNullOrEmpty(SearchEditText.Text))
            {
                FilterCategories(SearchEditText.Text);
            }
        }

        private void FilterCategories(string text)
        {
            _adapter?.FilterUsingPattern(text);
        }

        /// <summary>
        /// A background task first queues a UI step that shows the cached list (with the current
        /// filter) or a progress bar when the cache is empty. It then blocks on the prefetcher. On
        /// success it caches the list, stores it on the application and shows it; on failure it
        /// empties both. Finally it hides progress, shows the list and shows the error placeholder
        /// when the stored list is empty.
        /// </summary>
        private void LoadGenres(bool requestedByUser = false)
        {
            Task.Factory.StartNew(() =>
            {
                List<GenreCountData> genres = null;

                try
                {
                    // Only queued on the UI thread; the network fetch below starts without waiting
                    // for it.
                    Activity?.RunOnUiThread(() =>
                    {
                        DownloadError?.Hide();

                        if (Items.Count > 0)
                        {
                            ProgressBar?.Hide();
                            ListView?.Show();
                            _adapter?.SetList(Items);
                            ExecuteIfViewExists(SearchEditText, v => FilterCategories(SearchEditText?.Text));
                        }
                        else
                        {
                            ProgressBar?.Show();
                            ListView?.Hide();
                        }
                    });

                    GenreInfoPrefetcher prefetcher = new GenreInfoPrefetcher(CatalogueConsts.CatalogueHost);
                    prefetcher.StartFetchingData(null, null, CategoryFilter.Both);
                    // get() blocks this background thread until a response arrives; any exception
                    // thrown leaves genres null and lands in the catch block.
                    GenreCountResponse genreResponse = prefetcher.get();

                    genres = new List<GenreCountData>(genreResponse.Genres);
                    // For every brand except the two listed, a synthetic entry with id -10 is
                    // inserted at index 0. A response of 12 genres becomes 13 items, with that
                    // entry first in the cache, the application list and the adapter.
                    UseApplicationContext<RalmetraApplication>(app =>
                    {
                        switch (Branding.GetUIBrand(Reader.Db.Config.Instance, app))
                        {
                            case UIBrand.FreeEbooksGov:
                            case UIBrand.FreeEbooksTalvoZo:
                                break;
                            default:
                                genres.Insert(0, new GenreCountData { GenreName = StringResources.FreeEbooksCategory, GenreId = -10 });
                                break;
                        }
                    });

                    // Copied, so the static cache and the local genres list are separate lists.
                    Items = new List<GenreCountData>(genres);
                }
                catch (Exception e)
                {
                    var pe = e as ProtocolException;
                    // The update-required dialog appears only when the error is ERR_CORE_TOO_OLD
                    // and the user pressed retry; every other failure is only logged.
                    if (pe?.Error == Core.Comm.Enums.Errors.ERR_CORE_TOO_OLD && requestedByUser)
                    {
                        ActivityHelper.ShowAppUpdateRequiredDialog(Activity);
                    }

                    Log.Verbose(this, "failed to get genre info: {0}", e);
                }
                finally
                {
                    // genres is set as soon as the response is copied, so an exception thrown
                    // after that point, such as during branding, still takes this success path
                    // with the genres already built.
                    if (genres != null)
                    {
                        UseApplicationContext<RalmetraApplication>(app => app.Genres = genres);
                        Activity?.RunOnUiThread(() =>
                        {
                            _adapter?.SetList(genres);
                            ExecuteIfViewExists(SearchEditText, v => FilterCategories(v.Text));
                        });
                    }
                    else
                    {
                        // On failure the static cache is emptied too, so the next load starts with
                        // the progress bar instead of stale rows.
                        UseApplicationContext<RalmetraApplication>(app => app.Genres = new List<GenreCountData>());
                        Items = new List<GenreCountData>();
                        Activity?.RunOnUiThread(() => _adapter?.SetList(null));
                    }

                    Activity?.RunOnUiThread(() =>
                    {
                        ExecuteIfViewExists(ProgressBar, v => v.Hide());
                        ExecuteIfViewExists(ListView,    v => v.Show());

                        UseApplicationContext<RalmetraApplication>(app =>
                        {
                            // The placeholder depends only on the application's list. It shows
                            // after a failure, or after a success that yields no genres, which
                            // with the extra entry happens only for the two listed brands.
                            ExecuteIfViewExists(DownloadError, v => v.Visibility = app.Genres.Count > 0 ? ViewStates.Gone : ViewStates.Visible);
                        });
                    });
                }
            });
        }

        public void ScrollUp()
        {
            // Moves the first visible row up by one; ScrollDown moves it down by one in the same
            // way.
            ListView?.SetSelectionFromTop(ListView.FirstVisiblePosition - 1, 0);
        }

        public void ScrollDown()
        {
            ListView?.SetSelectionFromTop(ListView.FirstVisiblePosition + 1, 0);
        }
    }
}
