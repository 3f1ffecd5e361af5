/*
 * Shows a dialog listing book genres fetched from the catalogue host and reports the picked genre
 * id to the hosting activity, which must implement ICategoryListCommandHandler. OnCreateDialog
 * builds the Material dialog and finds its views; OnActivityCreated then wires the retry button
 * and calls LoadList. LoadList fetches on a background task, adds the synthetic "All" and, for
 * most brands, "free ebooks" entries at the top, and fills a RecyclerView on the UI thread, or
 * shows a retry message when nothing came back. Dismiss cancels the token source that LoadList
 * shares with its task. Back, volume and page keys close the dialog or page through the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Fragments;
using Object = Java.Lang.Object;
using System.Threading.Tasks;
using AFollestad.MaterialDialogs;
using AFollestad.MaterialDialogs.Internal;
using AFollestad.MaterialDialogs.SimpleList;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Http.Catalogue;
using Java.Lang;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Ralmetra.Activities.Interfaces;
using System.Threading;
using Ralmetra.AudioServices;
using Ralmetra.Extensions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync.Catalogue;
using Button = global::Android.Widget.Button;
using ProgressBar = global::Android.Widget.ProgressBar;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// Fragment wyswietlajacy liste kategorii
    /// </summary>
    public class CategoryChoiceDialogFragment : global::Android.Support.V4.App.DialogFragment, IDialogInterfaceOnKeyListener
    {
        public const string Tag = "CategoryChoiceDialogFragment";
        /// <summary>
        /// Synthetic genre id for the "All" entry, passed to the handler like a real genre id; the
        /// "free ebooks" entry uses -10 instead.
        /// </summary>
        public const int AllCategoriesId = -11;

        /// <summary>
        /// The _result callback.
        /// </summary>
        private Ralmetra.Mobile.Dialogs.Android.Callbacks.ButtonCallback _resultCallback;
        /// <summary>
        /// The _recycler view.
        /// </summary>
        private RecyclerView _recyclerView;
        /// <summary>
        /// The _progress bar.
        /// </summary>
        private ProgressBar _progressBar;
        /// <summary>
        /// The _retry message.
        /// </summary>
        private TextView _retryMsg;
        /// <summary>
        /// The _retry button.
        /// </summary>
        private Button _retryBtn;

        /// <summary>
        /// The _load cancelattion token source.
        /// </summary>
        private CancellationTokenSource _loadCancelattionTokenSrc;

        /// <summary>
        /// The _items.
        /// </summary>
        private List<CategoryItem> _items;

        /// <summary>
        /// The _callback.
        /// </summary>
        private ICategoryListCommandHandler _cmdHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryChoiceDialogFragment"/> class.
        /// </summary>
        /// <param name="javaReference">Java reference.</param>
        /// <param name="transfer">Transfer.</param>
        public CategoryChoiceDialogFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // Both constructors run Initialize, so the callback exists before OnCreateDialog hands
            // it to the dialog builder.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryChoiceDialogFragment"/> class.
        /// </summary>
        public CategoryChoiceDialogFragment()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        private void Initialize()
        {
            //Subscribe events
            _resultCallback = new Ralmetra.Mobile.Dialogs.Android.Callbacks.ButtonCallback();
            // Only the negative (Cancel) result is acted on; any other result is ignored.
            _resultCallback.ResultStream.Subscribe((result) =>
            {
                if (result == Ralmetra.Mobile.Dialogs.DialogResult.Negative)
                {
                    Dialog.Dismiss();
                }
            });
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
#pragma warning disable CS0618 // Type or member is obsolete
            // The deprecated Activity overload is used, so the obsolete warning is suppressed; an
            // activity that does not implement the interface leaves the handler null.
            _cmdHandler = activity as ICategoryListCommandHandler;
#pragma warning restore CS0618 // Type or member is obsolete
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Clearing the handler means the fragment holds no reference to an activity it has
            // left.
            _cmdHandler = null;
        }

        /// <summary>
        /// Raises the activity created event.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The button was found in OnCreateDialog, which runs earlier in the fragment
            // lifecycle, so it is set by this point.
            _retryBtn.Click += RetryBtn_Click;

            _recyclerView.RequestFocus();

            LoadList();
        }

        public override void Dismiss()
        {
            // Stops a running load from touching the views after its fetch; the field is null when
            // no load has started or the last one finished.
            _loadCancelattionTokenSrc?.Cancel();
            base.Dismiss();
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        private void RetryBtn_Click(object sender, EventArgs e)
        {
            LoadList();
        }

        /// <summary>
        /// Raises the create event.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            // Keeps this fragment instance, and its loaded fields, across activity recreation; set
            // before the base call.
            RetainInstance = true;
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Raises the create dialog event.
        /// </summary>
        /// <returns>The create dialog.</returns>
        /// <param name="savedInstanceState">Saved instance state.</param>
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            //Create Materail dialog
            var builder = new MaterialDialog
                .Builder(Activity)
                .CustomView(Resource.Layout.CategoryChoiceDialog, false)
                .Cancelable(true)
                .Title(Resource.String.CategoryChoiceDialog_Choose)
                .KeyListener(this)
                .NegativeText(Ralmetra.Mobile.Localization.StringResources.Cancel)
                .Callback(_resultCallback);
            var dialog = builder.Build();
            Cancelable = true;
            // The four views below are looked up in the inflated CategoryChoiceDialog layout, not
            // in a fragment view.
            var root = dialog.CustomView;

            _recyclerView = root.FindViewById<RecyclerView>(Resource.Id.SimpleListDialog_RecycllerView);
            _progressBar = root.FindViewById<ProgressBar>(Resource.Id.SimpleListDialog_ProgressBar);
            _retryMsg = root.FindViewById<TextView>(Resource.Id.SimpleListDialog_RetryMessage);
            _retryBtn = root.FindViewById<Button>(Resource.Id.SimpleListDialog_RetryBtn);

            _retryBtn.Text = Ralmetra.Mobile.Localization.StringResources.Retry;

            // On this device type the progress bar uses the googleBallsGray drawable for its
            // animation.
            if (DeviceHardwareUtils.IsInkBookFocus)
            {
                _progressBar.IndeterminateDrawable = ContextCompat.GetDrawable(Activity, Resource.Drawable.googleBallsGray);
            }

            return dialog;
        }

        public void LoadList()
        {
            // Each call creates a new source; Dismiss cancels it and the task sets the field back
            // to null at the end.
            _loadCancelattionTokenSrc = new CancellationTokenSource();
            // The token passed here only stops the task from starting if it is already cancelled;
            // the body checks it once, after the fetch.
            Task.Factory.StartNew(() =>
            {
                // View changes are posted to the UI thread; when the fragment has no activity the
                // update is skipped.
                Activity?.RunOnUiThread(() =>
                {
                    _progressBar?.Show();
                    _recyclerView?.Hide();
                    _retryMsg?.Hide();
                    _retryBtn?.Hide();
                });

                // Any exception while fetching leaves genres null, which leads to the retry branch
                // below.
                GenreCountResponse genres = null;
                try
                {
                    var fetcher = new GenreInfoPrefetcher(CatalogueConsts.CatalogueHost);
                    fetcher.StartFetchingData(null, string.Empty, CategoryFilter.Books);
                    genres = fetcher.get();
                }
                catch (System.Exception) { }


                // A cancelled load returns before changing any view, and this return also skips
                // clearing the field at the end.
                if (_loadCancelattionTokenSrc.IsCancellationRequested)
                {
                    return;
                }

                Activity?.RunOnUiThread(() =>
                {
                    _progressBar?.Hide();
                });

                if (genres != null && genres.Genres != null)
                {
                    // Fetched order is kept so that an index into _items matches the adapter
                    // position used in the click callback.
                    _items = genres.Genres.Select(ci => new CategoryItem()
                    {
                        Data = ci,
                    }).ToList();

                    var app = BaseActivity.CurrentActivity?.RalmetraApplication;
                    // The two listed brands get no "free ebooks" entry; every other brand gets one
                    // with id -10 at the top.
                    switch (Branding.GetUIBrand(Ralmetra.Reader.Db.Config.Instance, app))
                    {
                        case UIBrand.FreeEbooksTalvoZo:
                        case UIBrand.FreeEbooksGov:
                            break;
                        default:
                            _items.Insert(0, new CategoryItem
                            {
                                Data = new GenreCountData
                                {
                                    GenreName = Ralmetra.Mobile.Localization.StringResources.FreeEbooksCategory,
                                    GenreId = -10
                                }
                            });
                            break;

                    }

                    // Inserted last at index 0, so the order becomes All, then free ebooks if
                    // present, then the genres; with five genres and a default brand that is seven
                    // items, with index 2 the first fetched genre. The label gets an upper-case
                    // first letter, so "all" becomes "All".
                    _items.Insert(0, new CategoryItem
                    {
                        Data = new GenreCountData
                        {
                            GenreName = Ralmetra.Mobile.Localization.StringResources.FormatOption_All.Substring(0, 1).ToUpper() + Ralmetra.Mobile.Localization.StringResources.FormatOption_All.Substring(1),
                            GenreId = AllCategoriesId
                        }
                    });

                    Activity.RunOnUiThread(() =>
                    {
                        var adapter = new CustomAdapter(new ListCallback((dialog, index, item) =>
                        {
                            // The adapter was filled from _items in the same order, so the clicked
                            // position indexes the same entry.
                            var catSel = _items[index];
                            _cmdHandler.CategoryListSelectionChange(catSel.Data.GenreId);

                            (Activity.Application as RalmetraApplication).GASendEvent("Catalogue", "Category", catSel.Data.GenreName, 0);

                            // Selection both reports the genre and closes the dialog.
                            Dismiss();

                        }));
                        // The adapter needs the dialog: OnBindViewHolder fills rows only after
                        // this is set, and clicks pass it on.
                        adapter.SetDialog(Dialog as MaterialDialog);

                        // Each entry becomes a simple list item showing only the genre name; Add
                        // notifies the list per item.
                        _items.Select(item => new MaterialSimpleListItem.Builder(Activity)
                             .Content(item.Data.GenreName)
                             .Build()
                             ).ForEach(item => adapter.Add(item));

                        if (_recyclerView != null)
                        {
                            _recyclerView.SetLayoutManager(new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false));
                            _recyclerView.SetAdapter(adapter);
                            _recyclerView.OverScrollMode = OverScrollMode.Never;
                            // The list was hidden when loading began, so it becomes visible only
                            // once its adapter is set.
                            _recyclerView.Visibility = ViewStates.Visible;
                        }
                    });
                }
                else
                {
                    global::Android.Net.Wifi.WifiManager wifiManager = Context.GetSystemService(global::Android.Content.Context.WifiService) as global::Android.Net.Wifi.WifiManager;
                    // With Wi-Fi on the message says categories could not be downloaded; with
                    // Wi-Fi off, or no Wi-Fi manager, a general error text is shown.
                    string retryText = (wifiManager != null && wifiManager.IsWifiEnabled) ? Ralmetra.Mobile.Localization.StringResources.CannotDownloadCategories : Ralmetra.Mobile.Localization.StringResources.CountryChangeResolveCommonError;
                    Activity?.RunOnUiThread(() =>
                    {
                        // The progress bar was already hidden before this branch.
                        _retryMsg.Text = retryText;
                        _retryBtn?.Show();
                        _retryMsg?.Show();
                        _recyclerView?.Hide();
                    });
                }

                // Clearing the field leaves a later Dismiss with nothing to cancel.
                _loadCancelattionTokenSrc = null;
            }, _loadCancelattionTokenSrc.Token);
        }

        public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
        {
            // Returning true consumes the key; any other key returns false and the dialog handles
            // it as usual.
            switch (keyCode)
            {
                case Keycode.Back:
                    Dismiss();
                    return true;
                case Keycode.VolumeUp:
                case Keycode.PageUp:
                    ScrollUp();
                    return true;
                case Keycode.VolumeDown:
                case Keycode.PageDown:
                    ScrollDown();
                    return true;
            }
            return false;
        }

        private void ScrollUp()
        {
            if (_recyclerView?.ChildCount > 0)
            {
                var lm = _recyclerView.GetLayoutManager() as LinearLayoutManager;

                // A page is taken as the last fully visible position minus the first: with 10 to
                // 16 fully visible, itemCount is 6 and the list scrolls to position 4.
                var start = lm.FindFirstCompletelyVisibleItemPosition();
                var itemCount = lm.FindLastCompletelyVisibleItemPosition() - start;

                // Clamped so scrolling near the top never asks for a negative position.
                var position = System.Math.Max(0, start - itemCount);
                _recyclerView.ScrollToPosition(position);
            }
        }

        private void ScrollDown()
        {
            if (_recyclerView?.ChildCount > 0)
            {
                var lm = _recyclerView.GetLayoutManager() as LinearLayoutManager;

                var start = lm.FindFirstCompletelyVisibleItemPosition();
                var end = lm.FindLastCompletelyVisibleItemPosition();
                var itemCount = end - start;

                // Same page size as ScrollUp but counted from the last fully visible item: with 10
                // to 16 visible, position 22 is brought into view.
                var position = System.Math.Max(0, end + itemCount);
                _recyclerView.ScrollToPosition(position);
            }
        }

        /// <summary>
        /// Lets a C# delegate serve as the Java callback interface expected by the Material list
        /// API; deriving from Java.Lang.Object makes that possible.
        /// </summary>
        private class ListCallback : global::Java.Lang.Object, MaterialSimpleListAdapter.ICallback
        {
            private Action<MaterialDialog, int, MaterialSimpleListItem> _action;

            public ListCallback(Action<MaterialDialog, int, MaterialSimpleListItem> action)
            {
                _action = action;
            }

            public void OnMaterialListItemSelected(MaterialDialog p0, int p1, MaterialSimpleListItem p2)
            {
                _action?.Invoke(p0, p1, p2);
            }
        }

        /// <summary>
        /// Minimal adapter for MaterialSimpleListItems that shows only the text, in black with the
        /// dialog's regular font, and reports clicks through the given callback.
        /// </summary>
        private class CustomAdapter : RecyclerView.Adapter, IMDAdapter
        {
            private MaterialDialog _dialog;

            private MaterialSimpleListAdapter.ICallback _callback;

            public CustomAdapter(MaterialSimpleListAdapter.ICallback callback)
            {
                _callback = callback;
            }

            /// <summary>
            /// Used when the runtime wraps an existing Java object; the callback then stays null
            /// and clicks do nothing.
            /// </summary>
            public CustomAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {

            }

            /// <summary>
            /// Looks up the standard Android icon and title ids in the row layout and listens for
            /// clicks on the whole row.
            /// </summary>
            private class CustomViewHolder : RecyclerView.ViewHolder, View.IOnClickListener
            {
                public ImageView Icon { get; private set; }
                public TextView Title { get; private set; }

                public CustomAdapter Adapter { get; }

                public CustomViewHolder(View itemView, CustomAdapter adapter) : base(itemView)
                {
                    Icon = ItemView.FindViewById<ImageView>(global::Android.Resource.Id.Icon);
                    Title = ItemView.FindViewById<TextView>(global::Android.Resource.Id.Title);

                    Adapter = adapter;

                    ItemView.SetOnClickListener(this);
                }

                public void OnClick(View v)
                {
                    // AdapterPosition is the row's position at click time, so the callback gets
                    // the dialog, the index and the item at that index.
                    Adapter._callback?.OnMaterialListItemSelected(Adapter._dialog, AdapterPosition, Adapter.GetItem(AdapterPosition));
                }
            }

            List<MaterialSimpleListItem> _items = new List<MaterialSimpleListItem>();
            public void Add(MaterialSimpleListItem item)
            {
                _items.Add(item);
                // The new item is always last, so the inserted position is Count - 1.
                NotifyItemInserted(_items.Count - 1);
            }

            public MaterialSimpleListItem GetItem(int index)
            {
                return _items[index];
            }

            public override int ItemCount
            {
                get
                {
                    return _items.Count;
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // Rows bound before SetDialog stay unfilled, since the font comes from the
                // dialog's builder.
                if (_dialog != null)
                {
                    var h = holder as CustomViewHolder;
                    var item = _items[position];
                    h.Icon.Visibility = global::Android.Views.ViewStates.Gone;
                    h.Title.SetTextColor(global::Android.Graphics.Color.Black);
                    h.Title.Text = item.Content;

                    _dialog.SetTypeface(h.Title, _dialog.GetBuilder().RegularFont);
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // The row is not attached to the parent here because the RecyclerView attaches it
                // itself.
                return new CustomViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout._dialog_simple_list_item, parent, false), this);
            }

            public void SetDialog(MaterialDialog dialog)
            {
                _dialog = dialog;
            }
        }
    }

    /// <summary>
    /// Wraps one genre record; the list keeps these so a clicked index leads back to its genre id
    /// and name.
    /// </summary>
    internal class CategoryItem : Java.Lang.Object
    {
        public GenreCountData Data { get; set; }
    }
}
