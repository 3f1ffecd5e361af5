/*
 * Shows an in-book text search panel and a list of its results. Entering a query resets a search
 * state object that the host activity owns, then asks that state's text finder for matches in
 * batches; the finder's hit and end events add rows and toggle the progress and "not found" views.
 * The finder's handlers are subscribed on attach and again when a search starts, removed on
 * detach, and do their work on the UI thread. Scrolling to the end of the list asks for the next
 * batch. Picking a row stores its index as the current match and closes the panel, while back
 * clears the state and closes it as cancelled.
 */
namespace Ralmetra.Fragments
{
    using Activities;
    using Activities.WP7Epub;
    using Adapters;
    using global::Android.Graphics;
    using Extensions;
    using Helpers;
    using Ralmetra.Core.Epub.Reader.Search;
    using Ralmetra.Mobile.Localization;
    using Reader.Db;
    using Reader.Db.Configuration;
    using Reader.Native.Platforms.Monodroid;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Support.V4.Content;
    using global::Android.Views;
    using global::Android.Views.InputMethods;
    using global::Android.Widget;
    using Mobile.Dialogs;
    using System;
    using System.Linq;

    public class BookSearchFragment : BaseFragment, IScrollableFragment
    {
        /// <summary>
        /// Contract the host activity must implement: it supplies the search state shared with the
        /// reader and closes this panel, with cancelled telling whether a result was chosen.
        /// </summary>
        public interface IBookSearchFragmentListener
        {
            WP7SearchState GetSearchState();
            void HideSearchFragment(bool cancelled);
        }

        public const string Tag = "BookSearchFragment";
        
        /// <summary>
        /// Colours for the "not found" message, read from resources in OnActivityCreated and picked
        /// by viewer mode in UpdateControls.
        /// </summary>
        private Color _nightTextColor;
        private Color _dayTextColor;
        private RelativeLayout _searchLoadingFooter;
        private SearchResultsAdapter _searchResultsAdapter;
        private IBookSearchFragmentListener _listener;
        /// <summary>
        /// True while this fragment's handlers are subscribed to the finder, so they are never
        /// added twice; read and written only under _textFinderEventsLock.
        /// </summary>
        private bool _textFinderEventsAttached = false;
        private object _textFinderEventsLock = new object();

        /// <summary>
        /// Each view property looks the view up again on every access and returns null when the
        /// fragment has no view, so callers that can run outside the view's lifetime check for
        /// null.
        /// </summary>
        private ViewGroup SearchTopBar { get { return View == null ? null : View.FindViewById<ViewGroup>(Resource.Id.search_top_bar); } }
        private ImageButton SearchBackButton { get { return View == null ? null : View.FindViewById<ImageButton>(Resource.Id.search_back_button); } }
        private EditText SearchQueryEditText { get { return View == null ? null : View.FindViewById<EditText>(Resource.Id.search_query_edit_text); } }
        private ImageButton BeginSearchButton { get { return View == null ? null : View.FindViewById<ImageButton>(Resource.Id.begin_search_button); } }
        private ListView SearchResultsListView { get { return View == null ? null : View.FindViewById<ListView>(Resource.Id.search_results_list_view); } }
        private ProgressBar SearchResultsProgress { get { return View == null ? null : View.FindViewById<ProgressBar>(Resource.Id.search_results_progress); } }
        private CustomTextView SearchResultsNoItems { get { return View == null ? null : View.FindViewById<CustomTextView>(Resource.Id.search_results_no_items); } }

        public BookSearchFragment()
        {
        }

        /// <summary>
        /// Constructor the Xamarin.Android runtime uses when it wraps an existing Java instance.
        /// </summary>
        public BookSearchFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }
        #region Fragment
        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            SearchTopBar.SetTopBarBackground();
            BeginSearchButton.Click += BeginSearchButton_Click;
            SearchBackButton.Click += SearchBackButton_Click;
            // The footer is added before the adapter is assigned, which older Android ListView
            // versions require.
            _searchLoadingFooter = (RelativeLayout)((LayoutInflater)Activity.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.progress_bar_footer, null, false);
            SearchResultsListView.AddFooterView(_searchLoadingFooter);
            SearchResultsListView.Scroll += SearchResultsListView_Scroll;
            SearchResultsListView.ItemClick += SearchResultsListView_ItemClick;
            SearchQueryEditText.EditorAction += SearchQueryEditText_EditorAction;

            // The list is rebuilt from the matches already held in the shared state when there are
            // any, so results survive when the fragment is recreated.
            WP7SearchState searchState = _listener.GetSearchState();
            if (searchState.SearchMatches == null)
            {
                _searchResultsAdapter = new SearchResultsAdapter(Activity);
            }
            else
            {
                _searchResultsAdapter = new SearchResultsAdapter(Activity, searchState.SearchMatches);
            }
            SearchResultsListView.Adapter = _searchResultsAdapter;
            _nightTextColor = new Color(ContextCompat.GetColor(Context, Resource.Color.reader_message_text_night));
            _dayTextColor = new Color(ContextCompat.GetColor(Context, Resource.Color.reader_message_text_day));
            UpdateControls();

            // Without a touch screen, focus goes to the query box and the list is made focusable
            // so key navigation can reach it.
            if (!DeviceHardwareUtils.IsTouchScreen)
            {
                SearchQueryEditText.RequestFocus();
                SearchResultsListView.Focusable = true;
            }
            if (DeviceHardwareUtils.IsInkBookFocus)
            {
                SearchResultsProgress.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.progress_bar_inkbook);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_book_search, container, false);
        }

        public override void OnAttach(global::Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The later _listener calls depend on the host activity implementing
            // IBookSearchFragmentListener.
            _listener = activity as IBookSearchFragmentListener;
            AttachTextFinderEvents();
            // OnAttach runs before the view exists, so SearchResultsNoItems is null here and this
            // call has no effect; the call at the end of OnActivityCreated applies the colour.
            UpdateControls();
        }

        public override void OnDetach()
        {
            DetachTextFinderEvents();
            base.OnDetach();
        }

        public override void OnResume()
        {
            base.OnResume();
            SearchResultsNoItems.Text = StringResources.search_not_found;
        }
        #endregion

        private void UpdateControls()
        {
            if (SearchResultsNoItems != null)
            {
                // Night mode uses the night colour; every other viewer mode uses the day colour.
                Color textColor = Config.Instance.ViewerSettings.Mode == ViewerMode.NIGHT ? _nightTextColor : _dayTextColor;
                SearchResultsNoItems.SetTextColor(textColor);
            }
        }

        #region Text finder
        private void AttachTextFinderEvents()
        {
            // Detaching first removes any handlers left from an earlier call, so the handlers are
            // subscribed once, to the finder that the state holds now.
            DetachTextFinderEvents();

            lock (_textFinderEventsLock)
            {
                if (!_textFinderEventsAttached)
                {
                    WP7SearchState searchState = _listener.GetSearchState();
                    // If the state or its finder is missing, nothing is subscribed and the flag
                    // stays false, so a later call can try again.
                    if (searchState != null && searchState.TextFinder != null)
                    {
                        searchState.TextFinder.OnSearchEnd += TextFinder_OnSearchEnd;
                        searchState.TextFinder.OnSearchHit += TextFinder_OnSearchHit;
                        _textFinderEventsAttached = true;
                    }
                }
            }
        }

        private void DetachTextFinderEvents()
        {
            lock (_textFinderEventsLock)
            {
                if (_textFinderEventsAttached)
                {
                    WP7SearchState searchState = _listener.GetSearchState();
                    if (searchState != null && searchState.TextFinder != null)
                    {
                        searchState.TextFinder.OnSearchEnd -= TextFinder_OnSearchEnd;
                        searchState.TextFinder.OnSearchHit -= TextFinder_OnSearchHit;
                    }
                    // The flag is cleared even when no finder could be reached, so the next attach
                    // is not skipped.
                    _textFinderEventsAttached = false;
                }
            }
        }

        /// <summary>
        /// Finder events are raised without regard to the UI thread, so the work is posted to it,
        /// and nothing is done once the activity is gone or finishing.
        /// </summary>
        private void TextFinder_OnSearchEnd(bool obj)
        {
            var activity = Activity;
            if (activity == null || activity.IsFinishing)
            {
                return;
            }
            activity.RunOnUiThread(() =>
            {
                WP7SearchState searchState = _listener?.GetSearchState();
                if (SearchResultsProgress != null)
                {
                    SearchResultsProgress.Visibility = ViewStates.Gone;
                }
                // The "not found" text is shown only after the final batch and only if no match
                // was found; while more results may arrive, its visibility is left as it is.
                if (searchState != null && !searchState.HasMoreSearchResults && SearchResultsNoItems != null)
                {
                    SearchResultsNoItems.Visibility = searchState.SearchMatches.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                }
            });
        }

        private void TextFinder_OnSearchHit(FoundMatch match)
        {
            var activity = Activity;
            if (activity == null || activity.IsFinishing)
            {
                return;
            }
            activity.RunOnUiThread(() =>
            {
                _searchResultsAdapter?.AddItem(match);
            });
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Also used by the keyboard's Search action.
        /// </summary>
        private void BeginSearchButton_Click(object sender, EventArgs e)
        {
            // Makes sure the handlers are on the current finder before the search starts.
            AttachTextFinderEvents();
            string query = SearchQueryEditText.Text.Trim();
            WP7SearchState searchState = _listener.GetSearchState();
            // The query is trimmed first, so "  ab " becomes "ab", length 2, and only gets the
            // too-short toast; three characters are the minimum.
            if (string.IsNullOrEmpty(query) || query.Length < 3)
            {
                DialogService.ShowToast(StringResources.search_too_short, 2000);
                return;
            }
            (Activity.ApplicationContext as RalmetraApplication).GASendEvent("Book", "Search", query, 0);
            Activity.RunOnUiThread(() =>
            {
                if (_isAttached)
                {
                    SearchResultsNoItems.Visibility = ViewStates.Gone;
                    SearchResultsProgress.Visibility = ViewStates.Visible;
                }
            });
            // The shared state is reset before the finder starts: -1 for no chosen match, an empty
            // match list, and more results expected. SearchReady is false so scrolling cannot ask
            // for a batch while this one is running.
            searchState.CurrentSearchMatch = -1;
            searchState.SearchMatches.Clear();
            searchState.HasMoreSearchResults = true;
            searchState.SearchReady = false;
            searchState.SearchStarted = true;
            _searchResultsAdapter.ClearItems();
            searchState.TextFinder.Reset();
            // Starts a new search with the query; the scroll handler continues it with Search(20),
            // passing the same 20.
            searchState.TextFinder.Search(query, 20);
        }

        private void SearchResultsListView_Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            WP7SearchState searchState = _listener.GetSearchState();
            // Fires when the last visible row reaches the end of the list, which counts the
            // footer: first 10 plus 6 visible against a total of 16 triggers.
            if (e.FirstVisibleItem + e.VisibleItemCount >= e.TotalItemCount && searchState.SearchReady && searchState.HasMoreSearchResults && searchState.SearchStarted)
            {
                // Cleared before the request, so further scroll events cannot start another batch
                // until the flag is set again.
                searchState.SearchReady = false;
                Activity.RunOnUiThread(() =>
                {
                    SearchResultsProgress.Visibility = ViewStates.Visible;
                });
                searchState.TextFinder.Search(20);
            }
        }

        private void SearchQueryEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Search)
            {
                BeginSearchButton_Click(null, EventArgs.Empty);
            }
        }

        private void SearchResultsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows outside the adapter are ignored, including the loading footer, which ListView
            // gives the id -1.
            if (e.Id < 0 || e.Position >= _searchResultsAdapter.Count)
            {
                return;
            }
            var searchResult = _searchResultsAdapter[e.Position];
            WP7SearchState searchState = _listener.GetSearchState();
            // The chosen row's position becomes the current match for the host to use, and the
            // panel closes as not cancelled.
            searchState.CurrentSearchMatch = e.Position;
            HideFragment(false);
        }

        private void SearchBackButton_Click(object sender, EventArgs e)
        {
            // Back discards the query and all results before closing the panel as cancelled.
            Reset();
            HideFragment(true);
        }
        #endregion

        private void HideFragment(bool cancelled)
        {
            // The soft keyboard is hidden using the query box's window token before the host is
            // told to close the panel.
            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(SearchQueryEditText.WindowToken, HideSoftInputFlags.None);
            _listener.HideSearchFragment(cancelled);
        }

        #region Search state manipulation
        /// <summary>
        /// Can be called whether or not the fragment is attached or has a view, so each part is
        /// checked for null. The state is cleared and marked ready.
        /// </summary>
        internal void Reset()
        {
            if (_listener != null)
            {
                WP7SearchState searchState = _listener.GetSearchState();
                searchState.Clear();
                searchState.SearchReady = true;
            }
            if (_searchResultsAdapter != null)
            {
                _searchResultsAdapter.ClearItems();
            }
            if (SearchQueryEditText != null)
            {
                SearchQueryEditText.Text = string.Empty;
            }
        }
        #endregion

        #region IScrollableFragment implementation
        public void ScrollUp()
        {
            if (SearchResultsListView != null)
            {
                // Puts the row above the first visible one at the top: first visible 5 selects row
                // 4.
                SearchResultsListView.SetSelectionFromTop(SearchResultsListView.FirstVisiblePosition - 1, 0);
            }
        }

        public void ScrollDown()
        {
            if (SearchResultsListView != null)
            {
                // Pages down by putting the last visible row at the top of the list.
                SearchResultsListView.SetSelectionFromTop(SearchResultsListView.LastVisiblePosition, 0);
            }
        }
        #endregion
    }
}
