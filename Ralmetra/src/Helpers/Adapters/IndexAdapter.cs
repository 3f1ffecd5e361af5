/*
 * Shows a book's table of contents as a flat, indented list in list_row_index rows. PrepareData
 * walks the tree of TableOfContentsItem depth first and records each entry with its depth, which
 * GetView turns into left padding, text style and font. Chapters marked as read are drawn
 * underlined in dark_slate_blue, others in the day or night colour from the base class. SetItems
 * rebuilds the flat list and reports the new count, and GetItemIndex gives the position of the
 * first read chapter.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.Reader.Db;
using Java.Lang;
using Ralmetra.ViewModel;
using System.Linq;
using View = global::Android.Views.View;
using Color = global::Android.Graphics.Color;

namespace Ralmetra.Helpers.Adapters
{
    public class IndexAdapter : CustomBaseAdapter<IndexAdapter.IndexAdapterItem, Activity>
    {
        public class IndexAdapterItem : Java.Lang.Object
        {
            public TableOfContentsItem TocItem { get; set; }

            /// <summary>
            /// Depth in the tree: 0 for top-level entries, one more per nesting step.
            /// </summary>
            public int Level { get; set; }
        }

        private List<IndexAdapterItem> _items;

        /// <summary>
        /// Indent per level in pixels, read from indexViewItemPadding.
        /// </summary>
        private int _padding;

        public event Action<int> ItemsCountChanged;

        public override IndexAdapterItem this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public IndexAdapter(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public IndexAdapter(Activity context)
            : base(context)
        {
            _context = new WeakReference<Activity>(context);
            _items = new List<IndexAdapterItem>();
            // GetDimension returns pixels as a float; the cast drops the fraction.
            _padding = (int)context.Resources.GetDimension(Resource.Dimension.indexViewItemPadding);
        }

        public IndexAdapter(Activity context, List<TableOfContentsItem> items)
            : this(context)
        {
            PrepareData(items, _items, 0);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder;

            Activity context;

            // When the activity has been collected, the view is handed back as given, without
            // binding.
            if (!_context.TryGetTarget(out context))
            {
                return view;
            }

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_row_index, parent, false);

                holder = new ViewHolder();
                holder.Caption = view.FindViewById<CustomTextView>(Resource.Id.tocRowVeiw_title);
                view.SetTag(Resource.Layout.list_row_index, holder);
            }
            else
            {
                holder = (ViewHolder)convertView.GetTag(Resource.Layout.list_row_index);
            }

            var item = _items[position];

            var mode = Config.Instance.ViewerSettings.Mode;

            // SetTextAppearance without a context exists from API 23 on; older versions need the
            // overload that takes the context.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                holder.Caption.SetTextAppearance(item.Level == 0 ? Resource.Style.mainMenuIndexFirstLevelTextStyle : Resource.Style.mainMenuIndexSecondLevelTextStyle);
            }
            else
            {
                holder.Caption.SetTextAppearance(context, item.Level == 0 ? Resource.Style.mainMenuIndexFirstLevelTextStyle : Resource.Style.mainMenuIndexSecondLevelTextStyle);
            }

            holder.Caption.Text = item.TocItem.Title;
            // Only the left padding changes: level 2 with a 16px step gives 32px, while top, right
            // and bottom keep the layout's values.
            holder.Caption.SetPadding(item.Level * _padding, holder.Caption.PaddingTop, holder.Caption.PaddingRight, holder.Caption.PaddingBottom);

            holder.Caption.SetTextColor(item.TocItem.IsReadChapter ? new Color(ContextCompat.GetColor(context, Resource.Color.dark_slate_blue)) : DailyTextColor);

            holder.Caption.SetFont(context, item.Level == 0 ? "DroidSerif-Bold.ttf" : "DroidSerif.ttf");

            // The underline flag is set or cleared on every bind because recycled views keep their
            // paint flags.
            if (item.TocItem.IsReadChapter)
            {
                holder.Caption.PaintFlags |= PaintFlags.UnderlineText;
            }
            else
            {
                holder.Caption.PaintFlags &= ~PaintFlags.UnderlineText;
            }

            return view;
        }

        /// <summary>
        /// Pre-order: each entry is added before its children. Example: A with children A1 and A2,
        /// then B, yields A(0), A1(1), A2(1), B(0). A null SubItems ends that branch.
        /// </summary>
        private void PrepareData(IEnumerable<TableOfContentsItem> inItems, List<IndexAdapterItem> outItems, int level)
        {
            if (inItems == null)
            {
                return;
            }

            foreach (var item in inItems)
            {
                outItems.Add(new IndexAdapterItem
                {
                    TocItem = item,
                    Level = level
                });

                PrepareData(item.SubItems, outItems, level + 1);
            }
        }

        public void SetItems(IEnumerable<TableOfContentsItem> items)
        {
            // A null argument leaves the list empty and reports a count of 0.
            _items.Clear();

            if (items != null)
            {
                var list = new List<IndexAdapterItem>();

                PrepareData(items, list, 0);

                _items.AddRange(list);
            }

            NotifyDataSetChanged();

            if (ItemsCountChanged != null)
            {
                ItemsCountChanged(_items.Count);
            }
        }

        public int GetItemIndex()
        {
            // The result is the index of the first read chapter, or 0 when no chapter is read or
            // the list is empty.
            if (_items.Any())
            {
                var item = _items.FirstOrDefault(x => x.TocItem.IsReadChapter) ?? _items[0];

                return _items.IndexOf(item);
            }
            return 0;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public CustomTextView Caption { get; set; }
        }
    }
}
