/*
 * Runs a catalogue top bar fragment that has a normal row of buttons and an expanded search row,
 * and forwards user actions to the host activity when it implements ICatalogueTopBarHandler. Views
 * are looked up in the inflated layout on each property access, and the wiring in
 * OnActivityCreated skips any control the layout lacks. The text-changed handler keeps the search
 * text in a field, which GetSearchText reads and search requests pass to the handler. The search
 * text and the expanded state survive recreation through the instance state bundle, and a
 * back-button visibility requested before the view exists is held until the view is wired.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Extensions;
using Ralmetra.Model.Catalogue;
using System;
using System.Runtime.CompilerServices;
using Ralmetra.Mobile.IoC;
using Ralmetra.Adapters;
using Environment = Android.OS.Environment;
using Exception = System.Exception;
using File = Java.IO.File;
using Ralmetra.Core.Utils;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    using Log = Ralmetra.Core.Utils.Diag.Log;

    public class CatalogueTopBar : BaseTopBarFragment
    {
        public const string Tag = "CatalogueTopBarFragment";

        /// <summary>
        /// Trimmed copy of the edit text, kept up to date by SearchEditTextAfterTextChanged;
        /// searches send this value and the bundle saves it, not the widget's raw text.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Set by ShowExpandedSearch and cleared by HideExpandedSearch, so the saved state reflects
        /// the last request.
        /// </summary>
        private bool _isSearchExpanded;
        private EventHandler _settingsButtonHandler;
        /// <summary>
        /// The host activity when it implements the interface, otherwise null; every call goes
        /// through ?. so clicks then do nothing.
        /// </summary>
        private ICatalogueTopBarHandler _topBarHandler;
        /// <summary>
        /// Back-button visibility requested while BackButton was null; applied in
        /// OnActivityCreated.
        /// </summary>
        private bool _isBackVisible = false;

        /// <summary>
        /// Each view property searches the current view tree on every access rather than caching,
        /// so it returns null before OnCreateView has produced a view.
        /// </summary>
        protected LinearLayout MainLayout
        {
            get
            {
                return this.View?.FindViewById<LinearLayout>(Resource.Id.top_bar_layout);
            }
        }

        protected LinearLayout SearchExpandedLayout
        {
            get
            {
                return this.View?.FindViewById<LinearLayout>(Resource.Id.top_bar_search_expanded_layout);
            }
        }

        public ImageButton BackButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.back_button);
            }
        }

        protected ImageButton CatalogueButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.top_bar_catalogue);
            }
        }

        protected ImageButton SearchButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.top_bar_search);
            }
        }

        protected ImageButton SearchStartButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.top_bar_search_start);
            }
        }

        protected ImageButton SettingsButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.top_bar_settings);
            }
        }

        protected ImageButton SearchExpandedButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.expanded_search_button);
            }
        }

        protected ImageButton CloseButton
        {
            get
            {
                return this.View?.FindViewById<ImageButton>(Resource.Id.top_bar_close);
            }
        }

        protected EditText SearchEditText
        {
            get
            {
                return this.View?.FindViewById<EditText>(Resource.Id.top_bar_searchtext);
            }
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            if (activity is ICatalogueTopBarHandler)
                this._topBarHandler = activity as ICatalogueTopBarHandler;
        }

        public override void OnDetach()
        {
            // Cleared so that clicks arriving after detach no longer reach the old activity.
            _topBarHandler = null;
            base.OnDetach();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.top_bar, container, false);
            SetBackground(view as ViewGroup);
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (this.SettingsButton != null)
            {
				SettingsButton.Click += SettingsButton_Click;
            }

            if (this.SearchButton != null)
            {
                this.SearchButton.Click += SearchButton_Click;
            }

            if (this.SearchEditText != null)
            {
                SearchEditText.AfterTextChanged += SearchEditTextAfterTextChanged;
                SearchEditText.EditorAction += SearchEditText_EditorAction;
            }

            if (this.CatalogueButton != null)
            {
                CatalogueButton.Click += CatalogueButton_Click;

                // In free-books-only mode the catalogue button stays hidden, and
                // OnCatalogueTopBarCatalogueButtonSetVisiblity keeps it hidden too.
                if (RalmetraApplication.ShowOnlyFreeBooks)
                {
                    CatalogueButton.Visibility = ViewStates.Gone;
                }
            }

            if (this.BackButton != null)
            {
                this.BackButton.Visibility = _isBackVisible ? ViewStates.Visible : ViewStates.Gone;
                this.BackButton.Click += BackButton_Click;
            }

            if (this.SearchExpandedButton != null)
            {
                this.SearchExpandedButton.Click += SearchExpandedButton_Click;
            }

            if (this.SearchStartButton != null)
            {
                this.SearchStartButton.Click += SearchStartButton_Click;
            }

            // Restoring runs after AfterTextChanged is attached, so setting the text re-trims it
            // into _searchText; the keys must match those written in OnSaveInstanceState.
            if (savedInstanceState != null)
            {
                _searchText = savedInstanceState.GetString("CurrentSearchText");
                SetSearchText(_searchText);

                _isSearchExpanded = savedInstanceState.GetBoolean("IsSearchExpanded", false);
                if (_isSearchExpanded)
                {
                    // Null sender and args are enough because ShowExpandedSearch ignores both.
                    this.ShowExpandedSearch(null, null);
                }
            }

            if (this.SearchEditText != null)
            {
                SearchEditText.Focusable = true;
                SearchEditText.FocusChange += SearchEditText_FocusChange;
            }
        }

        private void SearchEditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
	        {
                // Forced shows the keyboard as soon as the field gains focus; nothing is done when
                // focus leaves.
                var manager = (InputMethodManager) this.Activity.GetSystemService(Context.InputMethodService);
                manager.ShowSoftInput(SearchEditText, ShowFlags.Forced);
	        }
        }

        void SearchStartButton_Click(object sender, EventArgs e)
        {
            StartSearch();
        }

        void SearchEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Starts a search on an Enter key-down or on the keyboard's Search action; the
            // matching key-up fails the Down test, so one Enter press sends one request.
            if ((e.Event != null && e.Event.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down) || e.ActionId == ImeAction.Search)
            {
                StartSearch();
                e.Handled = true;
                return;
            }

            // Leaving Handled false lets the widget apply its default handling for any other
            // editor action.
            e.Handled = false;
        }

        private void StartSearch()
        {
            // Sends the stored trimmed text, which stays null until a text change has happened;
            // the keyboard is hidden whether or not a handler is present.
            _topBarHandler?.OnCatalogueTopBarSearchRequest(GetSearchText());
            HideSoftKeyboard();
        }

        private void HideSoftKeyboard()
        {
            var manager = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
            manager.HideSoftInputFromWindow(SearchEditText.WindowToken, 0);
        }

        void BackButton_Click(object sender, EventArgs e)
        {
            Log.Verbose(this, "BackButton_Click");
            _topBarHandler?.OnCatalogueTopBarBackButtonClick();
        }

        /// <summary>
        /// Unlike StartSearch, this request leaves the soft keyboard as it is.
        /// </summary>
        void SearchExpandedButton_Click(object sender, EventArgs e)
        {
            _topBarHandler?.OnCatalogueTopBarSearchRequest(GetSearchText());
        }

        void CatalogueButton_Click(object sender, EventArgs e)
        {
            Log.Verbose(this, "CatalogueButton_Click");
            _topBarHandler?.OnCatalogueTopBarCategoriesButtonClick();
        }

        void SettingsButton_Click(object sender, EventArgs e)
        {
            _settingsProvider.ShowSettings();
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            this.ShowExpandedSearch(sender, e);
        }

        public override void OnDestroyView()
        {
            this.View.DisposeGraphicObjects();

            // Handlers are detached before base.OnDestroyView runs, while the view lookups still
            // find their targets.
            if (this.SearchEditText != null)
            {
                SearchEditText.AfterTextChanged -= SearchEditTextAfterTextChanged;
                SearchEditText.EditorAction -= SearchEditText_EditorAction;
                SearchEditText.FocusChange -= SearchEditText_FocusChange;
            }

            if (this.BackButton != null)
            {
                this.BackButton.Click -= BackButton_Click;
            }

            if (this.SettingsButton != null)
            {
                this.SettingsButton.Click -= _settingsButtonHandler;
            }

            if (this.SearchButton != null)
            {
                this.SearchButton.Click -= SearchButton_Click;
            }

            if (this.CatalogueButton != null)
            {
                this.CatalogueButton.Click -= CatalogueButton_Click;
            }

            _settingsButtonHandler = null;

            base.OnDestroyView();
        }

        public override void OnSaveInstanceState(Bundle savedInstanceState)
        {
            // OnActivityCreated reads these keys back, so renaming one side loses that state on
            // recreation.
            savedInstanceState.PutString("CurrentSearchText", _searchText);
            savedInstanceState.PutBoolean("IsSearchExpanded", _isSearchExpanded);

            base.OnSaveInstanceState(savedInstanceState);
        }

        void SearchEditTextAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Trims surrounding whitespace, so "  fantasy " is stored and searched as "fantasy".
            this._searchText = ((EditText)sender).Text.Trim();
        }

        public string GetSearchText()
        {
            return this._searchText;
        }

        /// <summary>
        /// Setting Text raises AfterTextChanged, which is how _searchText follows; with no view the
        /// call changes nothing, including _searchText.
        /// </summary>
        public void SetSearchText(string text)
        {
            if (this.SearchEditText != null)
            {
                this.SearchEditText.Text = text;
            }
        }

        /// <summary>
        /// Clearing goes through the same text-changed handler, which leaves _searchText as an
        /// empty string rather than null.
        /// </summary>
        public void ClearSearchText()
        {
            if (this.SearchEditText != null)
            {
                this.SearchEditText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Views switch only when the layout exists, but the flag is set either way so a later
        /// OnActivityCreated can restore the expanded row.
        /// </summary>
        public void ShowExpandedSearch(object sender, EventArgs e)
        {

            if (MainLayout != null)
            {
                MainLayout.Visibility = ViewStates.Gone;
                SearchExpandedLayout.Visibility = ViewStates.Visible;


                // Swaps click handlers: the search button stops opening the row and the close
                // button starts collapsing it; HideExpandedSearch reverses both.
                SearchButton.Click -= ShowExpandedSearch;
                CloseButton.Click += HideExpandedSearch;
            }

            _isSearchExpanded = true;
        }

        /// <summary>
        /// Shows the normal row again and hooks the search button back up so it can reopen the
        /// expanded row.
        /// </summary>
        public void HideExpandedSearch(object sender, EventArgs e)
        {
            MainLayout.Visibility = ViewStates.Visible;
            SearchExpandedLayout.Visibility = ViewStates.Gone;

            SearchButton.Click += ShowExpandedSearch;
            CloseButton.Click -= HideExpandedSearch;

            _isSearchExpanded = false;
        }


        /// <summary>
        /// The visibility changes at once when the button exists; otherwise the value is stored for
        /// OnActivityCreated to apply.
        /// </summary>
        public void OnCatalogueTopBarBackButtonSetVisibility(bool visible)
        {
            if (this.BackButton != null)
            {
                this.BackButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                _isBackVisible = visible;
            }
        }

        /// <summary>
        /// Does nothing when the button is absent, and unlike the back button no value is kept for
        /// later.
        /// </summary>
        public void OnCatalogueTopBarCatalogueButtonSetVisiblity(bool visible)
        {
            if (this.CatalogueButton != null)
            {
                if (RalmetraApplication.ShowOnlyFreeBooks)
                {
                    this.CatalogueButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    this.CatalogueButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                }
            }

        }

        /// <summary>
        /// Passes a null sender and EventArgs.Empty, which both show and hide ignore.
        /// </summary>
        public void OnCatalogueTopBarExpandedSearchSetVisibility(bool visible)
        {
            if (visible)
            {
                ShowExpandedSearch(null, EventArgs.Empty);
            }
            else
            {
                HideExpandedSearch(null, EventArgs.Empty);
            }
            
        }

        public void OnCatalogueTopBarSetSearchText(string query)
        {
            SetSearchText(query);
        }

        /// <summary>
        /// Contract the host activity implements to receive back, categories and search events;
        /// OnAttach picks it up by a type test.
        /// </summary>
        public interface ICatalogueTopBarHandler
        {
            void OnCatalogueTopBarBackButtonClick();
            void OnCatalogueTopBarCategoriesButtonClick();
            void OnCatalogueTopBarSearchRequest(string query);
        }
    }
}
