/*
 * Binds search matches to list rows, each showing the match quote with the found phrase in bold
 * and a line with the book percentage and title. The item list is guarded by one lock shared by
 * the indexer, Count, GetView and the add and clear methods, so reads and writes from different
 * threads don't overlap on the list; change notification runs outside the lock. Text colours are
 * resolved from resources once in the constructor and chosen per row by the viewer mode.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Epub.Reader.Search;
using Android.Support.V4.Content;
using Ralmetra.Reader.Db;
using Ralmetra.Helpers;
using Color = global::Android.Graphics.Color;
using View = global::Android.Views.View;

namespace Ralmetra.Adapters
{
    public class SearchResultsAdapter : BaseAdapter<FoundMatch>
    {
        protected object _itemsLock = new object();
        protected List<FoundMatch> _items;
        protected Activity _context;

        protected Color _nightTextColor;
        protected Color _dayTextColor;
        protected Color _greenTextColor;

        public override FoundMatch this[int position]
        {
            get
            {
                lock (_itemsLock)
                {
                    return _items[position];
                }
            }
        }

        public override int Count
        {
            get
            {
                lock (_itemsLock)
                {
                    return _items.Count;
                }
            }
        }

        public SearchResultsAdapter(Activity context)
        {
            _context = context;
            _items = new List<FoundMatch>();

            // Colours are resolved once here, so later resource lookups are not repeated per row.
            _greenTextColor = new Color(ContextCompat.GetColor(_context, Resource.Color.color_reader_view_mode_green_text));
            _nightTextColor = new Color(ContextCompat.GetColor(_context, Resource.Color.color_reader_view_mode_night_text));
            _dayTextColor = new Color(ContextCompat.GetColor(_context, Resource.Color.color_reader_view_mode_day_text));
        }

        public SearchResultsAdapter(Activity context, List<FoundMatch> initialList) 
            : this(context)
        {
            // Copies the list so later changes to the caller's list don't reach the adapter.
            _items = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(initialList, x => x));
        }

        public override long GetItemId(int position)
        {
            // The row id is simply the position, so ids shift when items are cleared or reordered.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            ViewHolder viewHolder = null;

            // New rows are inflated and given a holder; recycled rows reuse the holder stored
            // under the layout id key.
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.item_search_result, parent, false);
                viewHolder = new ViewHolder
                {
                    Quote     = view.FindViewById<CustomTextView>(Resource.Id.tv_search_result_quote),
                    Position  = view.FindViewById<CustomTextView>(Resource.Id.tv_search_result_position),
                };
                view.SetTag(Resource.Layout.item_search_result, viewHolder);
            }
            else
            {
                viewHolder = (ViewHolder)convertView.GetTag(Resource.Layout.item_search_result);
            }

            FoundMatch item = null;
            lock (_itemsLock)
            {
                item = _items[position];
            }

            // E.g. TextBefore "the ", FoundPhrase "cat", TextAfter " sat" gives "the <b>cat</b>
            // sat", rendered with the phrase in bold.
            viewHolder.Quote.TextFormatted = FormatHelper.GetFormattedHtml(item.TextBefore + "<b>" + item.FoundPhrase + "</b>" + item.TextAfter);
            // E.g. PercentInBook 42 in a chapter titled "Intro" gives "42%, Intro".
            viewHolder.Position.Text = $"{item.PercentInBook}%, {item.FoundIn.Title}";

            _ = Config.Instance.GuiSettings.FontSize;

            // Any mode other than night uses the day colour.
            if (Config.Instance.ViewerSettings.Mode == Ralmetra.Reader.Db.Configuration.ViewerMode.NIGHT)
            {
                viewHolder.Quote.SetTextColor(_nightTextColor);
                viewHolder.Position.SetTextColor(_nightTextColor);
            }
            else
            {
                viewHolder.Quote.SetTextColor(_dayTextColor);
                viewHolder.Position.SetTextColor(_dayTextColor);
            }

            return view;
        }

        public void ClearItems()
        {
            try
            {
                lock (_itemsLock)
                {
                    _items.Clear();
                }
                // Notification happens after the lock is released; a NullReferenceException from
                // the clear or the notification is swallowed, so the caller sees no error.
                NotifyDataSetChanged();
            }
            catch (NullReferenceException)
            {
            }
        }

        public void AddItem(FoundMatch item)
        {
            try
            {
                lock (_itemsLock)
                {
                    _items.Add(item);
                }
                // Same pattern as ClearItems: one notification per added item, with a
                // NullReferenceException swallowed.
                NotifyDataSetChanged();
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored on the row with SetTag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public CustomTextView Quote { get; set; }
            public CustomTextView Position { get; set; }
        }
    }
}
