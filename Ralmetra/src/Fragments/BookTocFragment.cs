/*
 * Shows one list that switches between the open book's table of contents, its bookmarks and its
 * quotes. The host activity implements IBookTocFragmentListener, which is captured in OnAttach;
 * through it the fragment gets the TOC, cover and document version, and asks the host to navigate,
 * delete or close. The three adapters are created the first time their tab is clicked and swapped
 * into the same TocList. Each adapter's ItemsCountChanged updates the empty-state text only while
 * that adapter is attached. The active tab survives recreation through the saved-state bundle. On
 * devices without a touch screen, focus alternates between the back button and the list, and
 * public methods move the list or the tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Controls;
using Ralmetra.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Helpers.Adapters;
using Ralmetra.Mobile.Common.Bookmarks;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Shared;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.SearchExtension.UserItems;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.ViewModel;

using Switch = Ralmetra.Controls.Switch;
using UserItemQuery = Ralmetra.Reader.Db.SearchExtension.UserItems.UserItemSearch;
using Color = global::Android.Graphics.Color;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    public class BookTocFragment : BaseFragment, IScrollableFragment
    {
        public const string Tag = "BookTocFragment";
        private const string ActiveTabKey = "active_tab";
        private Color _nightTextColor;
        private Color _dayTextColor;

        /// <summary>
        /// Each view property runs FindViewById on every access and returns null while the fragment
        /// has no view.
        /// </summary>
        private ImageButton TocBackButton => View?.FindViewById<ImageButton>(Resource.Id.TocBackButton);
        private ViewGroup TocTopBar => View?.FindViewById<ViewGroup>(Resource.Id.TocTopBar);
        private CustomTextView TocCaption => View?.FindViewById<CustomTextView>(Resource.Id.TocCaption);
        private ScrollDisabledListView TocList => View?.FindViewById<ScrollDisabledListView>(Resource.Id.TocList);
        private ImageView TocCover => View?.FindViewById<ImageView>(Resource.Id.TocCover);
        private Switch SwitchButtons => View?.FindViewById<Switch>(Resource.Id.SwitchButtons);
        private CustomTextView NoItemsText => View?.FindViewById<CustomTextView>(Resource.Id.NoItemsText);

        private IBookTocFragmentListener _listener;

        private IndexAdapter _tocAdapter;
        private BookmarkAdapter _bookmarkAdapter;
        private QuoteAdapter _quoteAdapter;

        /// <summary>
        /// Defaults to Toc (value 0) unless a saved state restores another tab.
        /// </summary>
        private TocTab _activeTab;

        /// <summary>
        /// Row index in the TOC adapter that ScrollTocListToSelectedItem selects.
        /// </summary>
        private int _currentChapterIndex;
        
        public BookTocFragment()
        {
            _currentChapterIndex = 0;
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses when it wraps an existing Java instance; it must
        /// only pass the handle through to the base class.
        /// </summary>
        public BookTocFragment(
            IntPtr javaReference,
            JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this._currentChapterIndex = 0;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (savedInstanceState != null)
            {
                // The stored int is cast back to the enum, so a missing key falls back to 0, which
                // is the Toc tab.
                _activeTab = (TocTab)savedInstanceState.GetInt(ActiveTabKey, 0);
            }

            TocTopBar.SetTopBarBackground();
            TocBackButton.Click += TocBackButton_Click;

            _nightTextColor = new Color(ContextCompat.GetColor(Context, Resource.Color.RalmetraNightTextColor));
            _dayTextColor = new Color(ContextCompat.GetColor(Context, Resource.Color.RalmetraDayTextColor));

            // The cover is only set when the inflated layout contains a TocCover view.
            if (TocCover != null)
                TocCover.SetImageBitmap(_listener.GetCover());
            TocList.ItemClick += TocList_ItemClick;

            // Buttons are added in the same order as the TocTab members, because Initialize
            // receives the tab as an int, and OnResume reaches the buttons by index 0 to 2.
            SwitchButtons.AddButton(StringResources.SwitchButtonTableOfContents, TocClick, true);
            SwitchButtons.AddButton(StringResources.SwitchButtonBookmarks, BookmarksClick, true);
            SwitchButtons.AddButton(StringResources.SwitchButtonQuotes, QuotesClick, true);                        

            SwitchButtons.Initialize((int)_activeTab);

            // Without touch input, the list takes focus and scrolls itself, and the switch is kept
            // out of the focus order.
            if (!DeviceHardwareUtils.IsTouchScreen)
            {
                SwitchButtons.Focusable = false;
                TocList.ScrollEnabled = true;
                TocList.Focusable = true;

                TocList.RequestFocus();

                // These two handlers pass focus between the back button and the list, so focus
                // toggles between the two views.
                TocBackButton.FocusChange += TocBackButton_FocusChange;
                TocList.FocusChange += TocList_FocusChange;

                // Moving up from the list goes to the back button.
                TocList.NextFocusUpId = TocBackButton.Id;
            }            
        }

        private void TocList_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if(!e.HasFocus)
                TocBackButton.RequestFocus();
        }

        private void TocBackButton_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
                TocList.RequestFocus();
        }

        public override void OnResume()
        {
            base.OnResume();

            // The labels are read again from StringResources on every resume, so they match the
            // current string values.
            SwitchButtons.Buttons[0].Button.ImageButton.Text = StringResources.SwitchButtonTableOfContents;
            SwitchButtons.Buttons[1].Button.ImageButton.Text = StringResources.SwitchButtonBookmarks;
            SwitchButtons.Buttons[2].Button.ImageButton.Text = StringResources.SwitchButtonQuotes;

            // The empty-state message depends on which adapter is attached. The TOC adapter has no
            // message of its own.
            if (TocList.Adapter == _quoteAdapter)
                NoItemsText.Text = StringResources.no_quotes;
            else if (TocList.Adapter == _bookmarkAdapter)
                NoItemsText.Text = StringResources.no_bookmarks;

            if (TocList.Adapter == _tocAdapter)
            {
                ScrollTocListToSelectedItem();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // The tab is saved as an int so that OnActivityCreated can cast it back.
            outState.PutInt(ActiveTabKey, (int)_activeTab);
            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.TocTabContainerLayout, container, false);
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // The `as` cast leaves _listener null if the activity does not implement the
            // interface. Most handlers below check for that before calling it.
            this._listener = activity as IBookTocFragmentListener;
        }

        /// <summary>
        /// Toc tab clicked
        /// </summary>
        private void TocClick(object sender, EventArgs e)
        {
            // The adapter is built and its count handler subscribed only once; later clicks reuse
            // it.
            if (_tocAdapter == null)
            {
                _tocAdapter = new IndexAdapter(Activity);
                _tocAdapter.ItemsCountChanged += TocAdapter_ItemsCountChanged;
            }

            if (TocList.Adapter != _tocAdapter)
            {
                // When switching from another tab, the TOC adapter is emptied before being
                // attached. UpdateToc then refills it.
                _tocAdapter.SetItems(null);
                TocList.Adapter = _tocAdapter;
            }

            UpdateToc();

            _activeTab = TocTab.Toc;
        }

        public void UpdateToc()
        {
            if (_listener != null && _tocAdapter != null)
            {
                _tocAdapter.SetItems(_listener.GetToc());
                // The adapter's own index replaces any value set earlier through
                // SetCurrentChapterIndex.
                _currentChapterIndex = _tocAdapter.GetItemIndex();
                ScrollTocListToSelectedItem();
            }
        }

        /// <summary>
        /// Only stores the index. Nothing scrolls until UpdateToc or OnResume calls
        /// ScrollTocListToSelectedItem.
        /// </summary>
        public void SetCurrentChapterIndex(int currentChapterIndex)
        {
            _currentChapterIndex = currentChapterIndex;
        }

        private void ScrollTocListToSelectedItem()
        {
            TocList.SetSelection(_currentChapterIndex);
        }

        /// <summary>
        /// The TOC has no empty-state message, so any count change hides the text, even a count of
        /// 0.
        /// </summary>
        private void TocAdapter_ItemsCountChanged(int count)
        {
            if (TocList.Adapter != _tocAdapter)
                return;
            NoItemsText.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Bookmarks tab clicked
        /// </summary>
        private void BookmarksClick(object sender, EventArgs e)
        {
            if (_bookmarkAdapter == null)
            {
                _bookmarkAdapter = new BookmarkAdapter(Activity, false) { UseDailyTextColor = true };
                _bookmarkAdapter.DeleteBookmark += BookmarkAdapter_DeleteBookmark;
                _bookmarkAdapter.GotoBookmark += BookmarkAdapter_GotoBookmark;
                _bookmarkAdapter.ItemsCountChanged += BookmarkAdapter_ItemsCountChanged;
            }

            if (TocList.Adapter != _bookmarkAdapter)
            {
                _bookmarkAdapter.SetItems(null);
                TocList.Adapter = _bookmarkAdapter;
            }

            UpdateBookmarks();

            _activeTab = TocTab.Bookmarks;
        }

        public void UpdateBookmarks()
        {
            // Does nothing until the bookmarks tab has been opened once.
            if (_bookmarkAdapter == null)
                return;

            if (_listener == null)
                return;
            var repo = IoCContainer.Instance.Resolve<IBookmarkRepository>();
            var versionInfo = _listener.GetVersionInfo();

            // Repository entries are unwrapped to their Bookmark property, cast to IBookmark and
            // materialised into a list for the adapter.
            var bookmarks = repo.GetBookmarksForDocument(new VersionInfoWrapper(versionInfo)).Select(x => x.Bookmark).Cast<IBookmark>().ToList();

            _bookmarkAdapter.SetItems(bookmarks);
        }

        private void BookmarkAdapter_ItemsCountChanged(int count)
        {
            if (TocList.Adapter != _bookmarkAdapter)
                return;
            // For example, a count of 0 shows "no bookmarks" and a count of 3 hides the text.
            NoItemsText.Visibility = count > 0 ? ViewStates.Gone : ViewStates.Visible;
            NoItemsText.Text = StringResources.no_bookmarks;
            UpdateNoItemsTextColor();
        }

        private void UpdateNoItemsTextColor()
        {
            // The colour follows the viewer mode in effect when the count changes: night text
            // colour in NIGHT mode, day colour otherwise.
            NoItemsText.SetTextColor(Config.Instance.ViewerSettings.Mode == ViewerMode.NIGHT ? _nightTextColor : _dayTextColor);
        }

        /// <summary>
        /// Quotes tab clicked
        /// </summary>
        private void QuotesClick(object sender, EventArgs e)
        {
            if (_quoteAdapter == null)
            {
                _quoteAdapter = new QuoteAdapter(Activity, false) { UseDailyTextColor = true};
                _quoteAdapter.DeleteBookmark += QuoteAdapter_DeleteBookmark;
                _quoteAdapter.GotoBookmark += QuoteAdapter_GotoBookmark;
                _quoteAdapter.ItemsCountChanged += QuoteAdapter_ItemsCountChanged;
            }

            // Unlike the other two tabs, the quote adapter is attached without being emptied
            // first. UpdateQuotes replaces its items right after.
            if (TocList.Adapter != _quoteAdapter)
            {
                TocList.Adapter = _quoteAdapter;
            }

            UpdateQuotes();

            _activeTab = TocTab.Quotes;
        }

        /// <summary>
        /// Does nothing until the quotes tab has been opened once.
        /// </summary>
        public void UpdateQuotes()
        {
            if (_quoteAdapter != null)
            {
                // Quotes for the open document, in the order set for NotesTab.QUOTES in
                // CreateSearchArgs.
                var quotes = UserItemQuery.search(this.CreateSearchArgs(NotesTab.QUOTES)).Cast<IQuote>();
                _quoteAdapter.SetItems(quotes);
            }
        }

        private void QuoteAdapter_ItemsCountChanged(int count)
        {
            if (TocList.Adapter != _quoteAdapter)
                return;
            NoItemsText.Visibility = count > 0 ? ViewStates.Gone : ViewStates.Visible;
            NoItemsText.Text = StringResources.no_quotes;
            UpdateNoItemsTextColor();
        }

        /// <summary>
        /// Sends a "Notepad"/"GotoQuote" analytics event with the document name, then asks the host
        /// to jump to the quote's TextStart.
        /// </summary>
        private void QuoteAdapter_GotoBookmark(IQuote quote)
        {
            if (_listener != null)
            {
                (Activity.ApplicationContext as RalmetraApplication).GASendEvent("Notepad", "GotoQuote", _listener.GetVersionInfo().DocumentName);
                _listener.GoToPosition(quote.TextStart);
            }
        }

        private void QuoteAdapter_DeleteBookmark(IQuote quote)
        {
            if (_listener != null)
            {
                _listener.DeleteQuote(quote);
            }
        }

        /// <summary>
        /// Same flow as for quotes, with a "GotoBookmark" event and the bookmark's TextStart.
        /// </summary>
        private void BookmarkAdapter_GotoBookmark(IBookmark bookmark)
        {
            if (_listener != null)
            {
                (Activity.ApplicationContext as RalmetraApplication).GASendEvent("Notepad", "GotoBookmark", _listener.GetVersionInfo().DocumentName);
                _listener.GoToPosition(bookmark.TextStart);
            }
        }

        private void BookmarkAdapter_DeleteBookmark(IBookmark bookmark)
        {
            if (_listener != null)
            {
                _listener.DeleteBookmark(bookmark);
            }
        }

        /// <summary>
        /// One click handler serves all three tabs and dispatches on whichever adapter is attached.
        /// </summary>
        private void TocList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (TocList.Adapter == _tocAdapter)
            {
                // Ignores clicks with a negative id or a position greater than the adapter count.
                if (e.Id < 0 || e.Position > _tocAdapter.Count)
                    return;

                var item = _tocAdapter[e.Position];
                GotoChapter(item.TocItem);
                return;
            }

            if (TocList.Adapter == _bookmarkAdapter)
            {
                // Bookmark and quote rows reuse the adapters' Goto handlers, so a row click sends
                // the same analytics event and does the same navigation.
                var item = _bookmarkAdapter[e.Position];
                BookmarkAdapter_GotoBookmark(item.Item);
                return;
            }

            if (TocList.Adapter == _quoteAdapter)
            {
                var item = _quoteAdapter[e.Position];
                QuoteAdapter_GotoBookmark(item.Item);
            }
        }

        /// <summary>
        /// Deletes the selected bookmark or quote through the host; in the TOC tab it does nothing.
        /// With no selection, SelectedItemPosition is negative and the method returns early.
        /// </summary>
        public void LongClick()
        {
            var position = TocList.SelectedItemPosition;
            if (position < 0 || position >= TocList.Adapter.Count)
                return;

            if (TocList.Adapter == _bookmarkAdapter)
            {
                var item = _bookmarkAdapter[position];
                BookmarkAdapter_DeleteBookmark(item.Item);
            }
            else if (TocList.Adapter == _quoteAdapter)
            {
                var item = _quoteAdapter[position];
                QuoteAdapter_DeleteBookmark(item.Item);
            }
        }

        private void GotoChapter(TableOfContentsItem item)
        {
            if (_listener != null)
            {
                _listener.GoToChapter(item);
            }
        }

        /// <summary>
        /// TOC back button clicked 
        /// </summary>
        private void TocBackButton_Click(object sender, EventArgs e)
        {
            if (_listener != null)
            {
                _listener.HideToc();
            }
        }

        /// <summary>
        /// Moves the last visible row to the top, so the list advances by roughly one screen.
        /// </summary>
        public void ScrollDown()
        {
            if(TocList!=null)
               TocList.SetSelectionFromTop(TocList.LastVisiblePosition, 0);
        }

        /// <summary>
        /// Places the row just above the first visible one at the top, stepping back one row. For
        /// example, with row 10 first visible, row 9 is selected at the top.
        /// </summary>
        public void ScrollUp()
        {
            if (TocList != null)
                TocList.SetSelectionFromTop(TocList.FirstVisiblePosition - 1, 0);
        }

        /// <summary>
        /// When the switch can move to a previous tab, focus returns to the visible list; otherwise
        /// focus goes to the back button.
        /// </summary>
        public void PreviousTab()
        {
            if (SwitchButtons.ClickPrevious())
            {
                if (TocList.Visibility == ViewStates.Visible)
                {
                    TocList.RequestFocus();
                }
            }
            else
            {
                TocBackButton.RequestFocus();
            }
        }

        /// <summary>
        /// When there is no next tab, focus is left unchanged.
        /// </summary>
        public void NextTab()
        {
            if (SwitchButtons.ClickNext())
            {
                if (TocList.Visibility == ViewStates.Visible)
                {
                    TocList.RequestFocus();
                }
            }
        }
        /// <summary>
        /// Builds a search argument limited to the open document's version. Each of the three
        /// handled tabs sorts by creation date ascending and sets the matching item type; any other
        /// NotesTab value leaves Sort and Type unset.
        /// </summary>
        private UserItemSearchArgument CreateSearchArgs(NotesTab current)
        {
            var args = new UserItemSearchArgument { VersionFilter = _listener.GetVersionInfo() };
            switch (current)
            {
                case NotesTab.BOOKMARKS:
                    args.Sort = UserItemSortOrder.DATE_CREATED_ASC;
                    args.Type = UserItemType.BOOKMARK;
                    break;
                case NotesTab.NOTES:
                    args.Sort = UserItemSortOrder.DATE_CREATED_ASC;
                    args.Type = UserItemType.NOTE;
                    break;
                case NotesTab.QUOTES:
                    args.Sort = UserItemSortOrder.DATE_CREATED_ASC;
                    args.Type = UserItemType.QUOTE;
                    break;
            }
            return args;
        }
        /// <summary>
        /// Implemented by the host activity. It supplies the content and performs navigation,
        /// deletion and closing of this panel.
        /// </summary>
        public interface IBookTocFragmentListener
        {
            List<TableOfContentsItem> GetToc();
            VersionInfo GetVersionInfo();
            Bitmap GetCover();
            void GoToChapter(TableOfContentsItem item);
            void GoToPosition(long position);
            void HideToc();
            void DeleteBookmark(IBookmark bookmark);
            void DeleteQuote(IQuote quote);
        }

        /// <summary>
        /// Member order must match the switch button order, because the values are stored and
        /// passed as ints.
        /// </summary>
        enum TocTab
        {
            Toc,
            Bookmarks,
            Quotes
        }
    }
}
