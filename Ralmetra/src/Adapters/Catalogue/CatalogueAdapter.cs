/*
 * Shows a flat list of catalogue items as a grid of rows. SetList cuts the list into rows of
 * _numColumns items. GetView inflates a row layout for 1, 2 or 3 columns and fills up to three
 * cells, hiding any cell past the end of a short row. Each cell container is tagged with an
 * ItemInfoHolder holding its row and cell indices, and the click handlers use these to look the
 * item up again in _items. The activity is held weakly, so work that needs it is skipped once it
 * has been collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Controls;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Extensions;
using Ralmetra.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Model.Catalogue;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync;
using Ralmetra.Services;
using Ralmetra.Utils;
using Square.Picasso;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Adapters.Catalogue
{
    /// <summary>
    /// Each adapter position is one grid row, a list of up to _numColumns items, not a single
    /// catalogue item.
    /// </summary>
    public class CatalogueAdapter : BaseAdapter<List<CatalogueItem>>
    {
        /// <summary>
        /// Rows built by SetList; the list is swapped for a new one on each call rather than
        /// changed in place.
        /// </summary>
        protected List<List<CatalogueItem>> _items;
        protected List<List<CatalogueItem>> _emptyList;
        /// <summary>
        /// Read once from the list view in the constructor and never updated, so it fixes both the
        /// row size in SetList and the layout chosen in GetView; a value other than 1, 2 or 3 makes
        /// the LayoutForNCols lookup in GetView throw.
        /// </summary>
        protected int _numColumns;
        /// <summary>
        /// A weak reference so the adapter does not keep a finished activity alive.
        /// </summary>
        private readonly WeakReference<BaseActivity> _activity;

        /// <summary>
        /// Raised by ViewClick with the id chosen by its purchase rules, not always the clicked
        /// item's own id.
        /// </summary>
        public EventHandler<ItemClickEventArgs> ItemClick;

        private bool _userHasSubscriptionInLibrary;

        private IScheduleProvider ScheduleProvider { get { return Mobile.IoC.IoCContainer.Instance.Resolve<IScheduleProvider>(); } }

        private ILogService LogService { get { return Mobile.IoC.IoCContainer.Instance.Resolve<ILogService>(); } }

        /// <summary>
        /// Returns null once the activity has been collected.
        /// </summary>
        public BaseActivity Activity
        {
            get
            {
                BaseActivity activity = null;
                _activity.TryGetTarget(out activity);
                return activity;
            }
        }

        /// <summary>
        /// Runs the action only while the activity is still alive; otherwise it does nothing, so
        /// SetCellContent loads no cover.
        /// </summary>
        private void UseActivity(Action<BaseActivity> action)
        {
            BaseActivity activity = null;
            if (_activity.TryGetTarget(out activity))
            {
                action(activity);
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public long ItemId { get; private set; }
            public bool AdultsOnly { get; private set; }

            public ItemClickEventArgs(long itemId, bool adultsOnly)
            {
                ItemId = itemId;
                AdultsOnly = adultsOnly;
            }
        }

        /// <summary>
        /// Maps a column count to its row layout; filled for 1, 2 and 3 in the constructor.
        /// </summary>
        protected readonly Dictionary<int, int> LayoutForNCols = new Dictionary<int, int>();
        private readonly object _itemsLock = new object();

        public CatalogueAdapter(BaseActivity context, CatalogueListView listView)
            : base()
        {
            _activity = new WeakReference<BaseActivity>(context);
            LayoutForNCols.Add(1, Resource.Layout.catalogue_item_oneclolumn);
            LayoutForNCols.Add(2, Resource.Layout.catalogue_item_twocolumns);
            LayoutForNCols.Add(3, Resource.Layout.catalogue_item_threecolumns);
            _numColumns = listView.NumColumns;

            _emptyList = new List<List<CatalogueItem>>();
            _items = _emptyList;
        }

        /// <summary>
        /// Extends Java.Lang.Object so it can be stored with View.SetTag; Row and Cell index into
        /// _items.
        /// </summary>
        private class ItemInfoHolder : Java.Lang.Object
        {
            public int Cell { get; set; }
            public int Row { get; set; }
        }

        private class CellHolder : Java.Lang.Object
        {
            public RelativeLayout Container { get; set; }
            public ImageView Miniature { get; set; }
            public CustomTextView Author { get; set; }
            public CustomTextView Title { get; set; }
            public CustomTextView Price { get; set; }
            public CustomTextView Category { get; set; }
            public Button DownloadButton { get; set; }
            public Button ReadButton { get; set; }
            public ImageView EbookItemImageView { get; set; }
            public ImageView AudioItemImageView { get; set; }
            public ProgressBar ProgressBar { get; set; }
        }

        /// <summary>
        /// The row position doubles as the id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns null when the inflated layout has no view with this id; SetCellContent then
        /// skips that cell. Handlers are attached here, only when a view is inflated, so recycled
        /// rows are not subscribed again.
        /// </summary>
        private CellHolder GetCellHolder(View view, int id)
        {
            RelativeLayout container = view.FindViewById<RelativeLayout>(id);

            if (container == null)
            {
                return null;
            }

            container.Click += ViewClick;

            var cellHolder = new CellHolder
            {
                Container = container,
                Miniature = container.FindViewById<ImageView>(Resource.Id.catalogue_cover),
                Author = container.FindViewById<CustomTextView>(Resource.Id.catalogue_author),
                Title = container.FindViewById<CustomTextView>(Resource.Id.catalogue_title),
                Price = container.FindViewById<CustomTextView>(Resource.Id.catalogue_price),
                DownloadButton = container.FindViewById<Button>(Resource.Id.catalogue_download),
                ReadButton = container.FindViewById<Button>(Resource.Id.catalogue_read),
                Category = container.FindViewById<CustomTextView>(Resource.Id.catalogue_category),
                AudioItemImageView = container.FindViewById<ImageView>(Resource.Id.catalogue_audio_item_image),
                EbookItemImageView = container.FindViewById<ImageView>(Resource.Id.catalogue_ebook_item_image),
                ProgressBar = container.FindViewById<ProgressBar>(Resource.Id.catalogue_reading_progress_bar)
            };

            cellHolder.DownloadButton.Click += DownloadButtonClick;
            cellHolder.DownloadButton.Text = StringResources.Download;

            cellHolder.ReadButton.Click += ReadButtonClick;
            cellHolder.ReadButton.Text = StringResources.Open;

            var serifFont = TypefaceManager.Get("DroidSerif.ttf");
            var serifBoldFont = TypefaceManager.Get("DroidSerif-Bold.ttf");

            cellHolder.Author.SetTypeface(serifFont, TypefaceStyle.Normal);
            cellHolder.Title.SetTypeface(serifBoldFont, TypefaceStyle.Normal);
            cellHolder.Price.SetTypeface(serifBoldFont, TypefaceStyle.Normal);
            cellHolder.Category.SetTypeface(serifBoldFont, TypefaceStyle.Normal);
            cellHolder.DownloadButton.SetTypeface(serifBoldFont, TypefaceStyle.Normal);
            cellHolder.ReadButton.SetTypeface(serifBoldFont, TypefaceStyle.Normal);

            return cellHolder;
        }

        /// <summary>
        /// Looks up the item through the tag's row and cell and opens its latest local version,
        /// passing -1.
        /// </summary>
        private void ReadButtonClick(object sender, EventArgs e)
        {
            var button = sender as Button;

            var holder = button.GetTag(Resource.Layout.catalogue_strip_layout) as ItemInfoHolder;
            var versionInfo = VersionInfo.getLatestVersion(_items[holder.Row][holder.Cell].Description.Id);
            Activity.OpenContent(versionInfo, -1);
        }

        /// <summary>
        /// Ignored while a sync is running. If a local version exists it is restored from the trash
        /// and downloaded by version id; otherwise the catalogue id goes to the unlimited download
        /// path. The button is hidden afterwards.
        /// </summary>
        private void DownloadButtonClick(object sender, EventArgs e)
        {
            if (SyncManager.Instance.IsInProgress)
            {
                return;
            }

            var button = (sender as Button);
            var holder = button.GetTag(Resource.Layout.catalogue_strip_layout) as ItemInfoHolder;
            var itemDescription = _items[holder.Row][holder.Cell].Description;

            var versionInfo = VersionInfo.getLatestVersion(itemDescription.Id);

            if (versionInfo != null)
            {
                ShelfUtils.TryRestoreFromTrash(Activity, versionInfo);
                BookDownloadService.DownloadBook(Activity, versionInfo.Id);
            }
            else
            {
                BookDownloadService.DownloadBookUnlimited(Activity, itemDescription.Id);
            }

            button.Visibility = ViewStates.Gone;
        }

        private void SetCellContent(CellHolder cellHolder, List<CatalogueItem> rowItems, int row, int cell)
        {
            if (cellHolder == null)
            {
                return;
            }

            // A cell index past the row's end hides the cell; with 5 items in 2 columns the last
            // row has one item, so cell 1 gives 2 > 1 and is hidden.
            if (cell + 1 > rowItems.Count)
            {
                if (cellHolder.Container.Visibility != ViewStates.Gone)
                {
                    cellHolder.Container.Visibility = ViewStates.Gone;
                }
                return;
            }

            var catalogueItem = rowItems[cell];

            cellHolder.Title.Text = catalogueItem.Description.Title;
            cellHolder.Author.Text = catalogueItem.Description.Author;
            // Two decimals then the currency, so price 12.5 with currency "EUR" gives "12.50 EUR",
            // with the decimal separator from the current culture.
            cellHolder.Price.Text = string.Format("{0:0.00} {1}",
                    catalogueItem.Description.Price, catalogueItem.Description.Currency);
            cellHolder.Category.Text = catalogueItem.Description.GenreName;

            // Reuses the tag already on a recycled container, so only its indices change.
            var tag = cellHolder.Container.GetTag(Resource.Layout.catalogue_strip_layout) as ItemInfoHolder ?? new ItemInfoHolder();
            tag.Cell = cell;
            tag.Row = row;

            // Reset on every bind so a recycled cell keeps nothing from the item it showed before.
            cellHolder.ReadButton.Visibility = ViewStates.Gone;
            cellHolder.DownloadButton.Visibility = ViewStates.Gone;
            cellHolder.Price.Visibility = ViewStates.Gone;
            cellHolder.EbookItemImageView.Hide();
            cellHolder.AudioItemImageView.Hide();

            UseActivity(activity =>
            {
                string url = catalogueItem.Description.CoverUrl ?? "";
                int coverWidth = activity.Resources.GetDimensionPixelSize(Resource.Dimension.catalogue_cover_width);

                // Asks for a smaller cover when the cell is narrower than 200 px; with a cover
                // width of 150, "…?size=w200" becomes "…?size=w150". Other URLs are left as they
                // are.
                if (url.EndsWith("?size=w200") && coverWidth < 200)
                {
                    url = url.Replace("?size=w200", string.Format("?size=w{0}", coverWidth));
                }

                LoadCoverImage(activity, cellHolder.Miniature, url, coverWidth, catalogueItem.Description.Title);
            });

            if (cellHolder.Container.Visibility != ViewStates.Visible)
            {
                cellHolder.Container.Visibility = ViewStates.Visible;
            }

            cellHolder.Container.SetTag(Resource.Layout.catalogue_strip_layout, tag);
            // An item marked as read shows a full bar whatever its stored progress; the bar is
            // shown only when there is progress or the read mark.
            cellHolder.ProgressBar.Progress = catalogueItem.MarkedAsRead ? 100 : catalogueItem.Progress;
            cellHolder.ProgressBar.Visibility = catalogueItem.Progress > 0 || catalogueItem.MarkedAsRead ? ViewStates.Visible : ViewStates.Gone;
            cellHolder.ProgressBar.SetReadingProgressBarColor(catalogueItem.MarkedAsRead);
        }

        /// <summary>
        /// A null convertView means a new row: the layout is inflated, a CellHolder is built for
        /// each of the three slots, and the ViewHolder is stored on the row view. A recycled row
        /// gets its ViewHolder back from that tag, and all three cells are then bound again from
        /// _items.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder viewHolder = null;

            if (convertView == null)
            {
                view = Activity.LayoutInflater.Inflate(LayoutForNCols[_numColumns], parent, false);
                viewHolder = new ViewHolder();
                viewHolder.Cell1 = GetCellHolder(view, Resource.Id.catalogue_strip_root_1);
                viewHolder.Cell2 = GetCellHolder(view, Resource.Id.catalogue_strip_root_2);
                viewHolder.Cell3 = GetCellHolder(view, Resource.Id.catalogue_strip_root_3);
                view.SetTag(Resource.Layout.catalogue_strip_layout, viewHolder);
            }
            else
            {
                viewHolder = (ViewHolder)convertView.GetTag(Resource.Layout.catalogue_strip_layout);
            }

            var rowItems = _items[position];

            SetCellContent(viewHolder.Cell1, rowItems, position, 0);
            SetCellContent(viewHolder.Cell2, rowItems, position, 1);
            SetCellContent(viewHolder.Cell3, rowItems, position, 2);

            return view;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public CellHolder Cell1 { get; set; }
            public CellHolder Cell2 { get; set; }
            public CellHolder Cell3 { get; set; }
        }

        /// <summary>
        /// Picks the id to report. With unlimited purchase off, the linked ebook id is used when
        /// present. With it on, an audio item whose linked ebook is not unlimited keeps its own id;
        /// any other item uses the linked ebook id when present. An ArgumentOutOfRangeException
        /// from the lookup, which happens when the stored row and cell no longer fit _items, is
        /// ignored and no event is raised.
        /// </summary>
        private void ViewClick(object sender, EventArgs e)
        {
            var v = sender as RelativeLayout;
            var holder = v.GetTag(Resource.Layout.catalogue_strip_layout) as ItemInfoHolder;
            try
            {
                var itemDescription = _items[holder.Row][holder.Cell].Description;
                long itemId;

                if (Config.Instance.CanPurchaseUnlimited == false)
                {
                    itemId = itemDescription.LinkedEbookId ?? itemDescription.Id;
                }
                else
                {
                    if (itemDescription.IsAudio() && itemDescription.LinkedEbookUnl == false)
                    {
                        itemId = itemDescription.Id;
                    }
                    else
                    {
                        itemId = itemDescription.LinkedEbookId ?? itemDescription.Id;
                    }
                }

                if (ItemClick != null)
                {
                    ItemClick(this, new ItemClickEventArgs(itemId, itemDescription.AdultsOnly));
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Groups items by index divided by _numColumns: 7 items in 3 columns give indices 0–2 in
        /// row 0, 3–5 in row 1 and 6 in row 2, so rows of 3, 3 and 1. A null list gives no rows.
        /// The list view is notified in both cases.
        /// </summary>
        public void SetList(List<CatalogueItem> list, bool userHasSubscriptionInLibrary)
        {
            _userHasSubscriptionInLibrary = userHasSubscriptionInLibrary;

            if (list != null)
            {
                list = new List<CatalogueItem>(list);

                var groups = list.
                    Select((x, i) => new { Position = i, Value = x })
                    .GroupBy(x => x.Position / _numColumns);

                var newItems = groups
                    .Select(x => x.Select(v => v.Value).ToList())
                    .ToList();

                _items = newItems;
            }
            else
            {
                _items = new List<List<CatalogueItem>>();
            }

            NotifyDataSetChanged();
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Returns a whole row, not one item.
        /// </summary>
        public override List<CatalogueItem> this[int position]
        {
            get
            {
                return _items[position];
            }
        }

        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        #endregion

        /// <summary>
        /// The transform is kept as the image view's Tag, and the request is tagged with this
        /// adapter, which Picasso can use to pause or cancel all of this adapter's loads together.
        /// The placeholder shows until the cover arrives, and the transform gets the title and URL
        /// as its caption.
        /// </summary>
        private void LoadCoverImage(global::Android.App.Activity context, ImageView imageView, String coverUrl, int maxWidth, String description)
        {
            var coverTransform = new CoverTransform(maxWidth)
            {
                Caption = description + " (" + coverUrl + ")"
            };
            imageView.Tag = coverTransform;
            Picasso.With(context)
                .Load(coverUrl)
                .Tag(this)
                .Placeholder(Resource.Drawable.ico_default_cover)
                .Transform(coverTransform)
                .Into(imageView);
        }
    }
}
