using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db.UserItems;
using ListView = global::Android.Widget.ListView;
using Switch = global::Ralmetra.Controls.Switch;
using TextView = global::Android.Widget.TextView;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// The notes tab of the tabs screen: the reader's bookmarks and quotes of all books, newest
    /// first, one kind at a time (switch buttons). A row's go-to and delete buttons are handed to
    /// the hosting activity (INotepadFragmentListener), which asks, removes and calls
    /// UpdateBookmarks/UpdateQuotes back.
    /// </summary>
    public class NotepadFragment : BaseFragment, IScrollableFragment
    {
        public interface INotepadFragmentListener
        {
            void DeleteBookmark(IBookmark bookmark);

            void DeleteQuote(IQuote quote);

            void GotoPosition(IDocumentLinkedItem item);
        }

        private enum NotepadTab
        {
            Bookmarks,
            Quotes
        }

        private const string CurrentTabKey = "notepad_tab";

        private INotepadFragmentListener _listener;
        private NotepadTab _tab = NotepadTab.Bookmarks;
        private NotepadAdapter _adapter;

        private Switch SwitchButtons => View?.FindViewById<Switch>(Resource.Id.NotepadSwitchButtons);
        private ListView NotepadListView => View?.FindViewById<ListView>(Resource.Id.NotepadListView);
        private TextView NoItems => View?.FindViewById<TextView>(Resource.Id.NoItems);

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            _listener = activity as INotepadFragmentListener;
        }

        public override void OnDetach()
        {
            _listener = null;
            base.OnDetach();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                _tab = (NotepadTab)savedInstanceState.GetInt(CurrentTabKey, (int)NotepadTab.Bookmarks);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return inflater.Inflate(Resource.Layout.Layout_Notepad, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _adapter = new NotepadAdapter(this);
            NotepadListView.Adapter = _adapter;

            SwitchButtons.ClearButtons();
            SwitchButtons.AddButton(StringResources.SwitchButtonBookmarks, (o, e) => ShowTab(NotepadTab.Bookmarks));
            SwitchButtons.AddButton(StringResources.SwitchButtonQuotes, (o, e) => ShowTab(NotepadTab.Quotes));
            SwitchButtons.Initialize((int)_tab, true);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Items may have been added or removed in the reader meanwhile.
            ShowTab(_tab);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt(CurrentTabKey, (int)_tab);
            base.OnSaveInstanceState(outState);
        }

        public void UpdateBookmarks()
        {
            if (_tab == NotepadTab.Bookmarks)
            {
                ShowTab(NotepadTab.Bookmarks);
            }
        }

        public void UpdateQuotes()
        {
            if (_tab == NotepadTab.Quotes)
            {
                ShowTab(NotepadTab.Quotes);
            }
        }

        private void ShowTab(NotepadTab tab)
        {
            _tab = tab;
            if (View == null || _adapter == null)
            {
                return;
            }

            IEnumerable<IDocumentLinkedItem> items = tab == NotepadTab.Bookmarks
                ? UserItemFactory.Bookmarks.GetAll().Cast<IDocumentLinkedItem>()
                : UserItemFactory.Quotes.GetAll().Cast<IDocumentLinkedItem>();
            _adapter.SetItems(items.Where(item => !item.IsRemoved).OrderByDescending(item => item.CreationDate).ToList());

            NoItems.Text = tab == NotepadTab.Bookmarks ? StringResources.no_bookmarks : StringResources.no_quotes;
            NoItems.Visibility = _adapter.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            NotepadListView.Visibility = _adapter.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        private void Delete(IDocumentLinkedItem item)
        {
            if (item is IBookmark bookmark)
            {
                _listener?.DeleteBookmark(bookmark);
            }
            else if (item is IQuote quote)
            {
                _listener?.DeleteQuote(quote);
            }
        }

        private void Goto(IDocumentLinkedItem item)
        {
            _listener?.GotoPosition(item);
        }

        #region IScrollableFragment

        public void ScrollUp()
        {
            ScrollBy(-1);
        }

        public void ScrollDown()
        {
            ScrollBy(1);
        }

        /// <summary>
        /// Moves the list by one screen of rows in the given direction (-1 up, 1 down).
        /// </summary>
        private void ScrollBy(int direction)
        {
            var list = NotepadListView;
            if (list == null || list.ChildCount == 0)
            {
                return;
            }

            var rowHeight = list.GetChildAt(0).MeasuredHeight;
            var rows = rowHeight > 0 ? Math.Max(1, list.MeasuredHeight / rowHeight) : 1;
            var position = Math.Max(0, Math.Min(_adapter.Count - 1, list.FirstVisiblePosition + direction * rows));
            list.SetSelection(position);
        }

        #endregion

        private class NotepadAdapter : BaseAdapter<IDocumentLinkedItem>
        {
            private readonly NotepadFragment _fragment;
            private List<IDocumentLinkedItem> _items = new List<IDocumentLinkedItem>();

            public NotepadAdapter(NotepadFragment fragment)
            {
                _fragment = fragment;
            }

            public void SetItems(List<IDocumentLinkedItem> items)
            {
                _items = items;
                NotifyDataSetChanged();
            }

            public override IDocumentLinkedItem this[int position] => _items[position];

            public override int Count => _items.Count;

            public override Java.Lang.Object GetItem(int position) => null;

            public override long GetItemId(int position) => _items[position].Id;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;
                var holder = view?.Tag as RowHolder;
                if (holder == null)
                {
                    view = _fragment.Activity.LayoutInflater.Inflate(Resource.Layout.Layout_BookmarkListItem, parent, false);
                    holder = new RowHolder(view);
                    holder.GotoButton.Click += (s, e) => _fragment.Goto(holder.Item);
                    holder.DeleteButton.Click += (s, e) => _fragment.Delete(holder.Item);
                    view.Tag = holder;
                }

                var item = _items[position];
                holder.Item = item;
                // A bookmark shows its name, a quote its text.
                holder.Content.Text = item is IQuote ? item.Text : item.Name;
                holder.BookTitle.Text = item.DocTitle;
                holder.Date.Text = item.CreationDate.ToLocalTime().ToString("g");
                return view;
            }
        }

        private class RowHolder : Java.Lang.Object
        {
            public RowHolder(View row)
            {
                Content = row.FindViewById<TextView>(Resource.Id.Content);
                BookTitle = row.FindViewById<TextView>(Resource.Id.BookTitle);
                Date = row.FindViewById<TextView>(Resource.Id.Date);
                GotoButton = row.FindViewById<View>(Resource.Id.GotoButton);
                DeleteButton = row.FindViewById<View>(Resource.Id.DeleteButton);
            }

            public IDocumentLinkedItem Item { get; set; }

            public TextView Content { get; }

            public TextView BookTitle { get; }

            public TextView Date { get; }

            public View GotoButton { get; }

            public View DeleteButton { get; }
        }
    }
}
