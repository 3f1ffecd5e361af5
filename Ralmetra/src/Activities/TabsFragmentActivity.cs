/*
 * Hosts the app's four main tabs (My Ralmetra, catalogue, shelves and notepad) in a fragment tab
 * host, and relays commands from the child fragments and top bars to whichever fragment currently
 * holds the matching tag. Lifecycle methods tie the pieces together: OnCreate builds the tabs and
 * may launch a follow-up activity carried in the launch intent, and OnResume refreshes labels,
 * switches to a requested tab, decides whether to auto-sync and subscribes to book-rating prompts.
 * OnPause undoes that subscription. Any activity launched from here sets a static flag, so that
 * the next OnResume skips auto-sync. View models and purchase-flow flags survive configuration
 * changes through RetainObject.
 */
#region Using Directives

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Ralmetra.Activities.Interfaces;
using Ralmetra.Api.Auth.Client;
using Ralmetra.Controls;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Fragments;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Utils.Db;
using Ralmetra.Services;
using Ralmetra.Utils;
using Ralmetra.ViewModel;
using Debug = System.Diagnostics.Debug;
using ReaderConfig = Ralmetra.Reader.Db.Config;
using View = global::Android.Views.View;

#endregion

namespace Ralmetra.Activities
{
    using Log = Ralmetra.Core.Utils.Diag.Log;
    [Activity(Name = "ralmetra.activities.TabsFragmentActivity", Exported = true, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class TabsFragmentActivity : BaseActivity,
        IShelfCommandHandler, ICategoryListCommandHandler,
        CatalogueGridFragment.ICatalogueGridAttachDeattachHandler,
        Fragments.CatalogueTopBar.ICatalogueTopBarHandler, TabHost.IOnTabChangeListener, NotepadFragment.INotepadFragmentListener
    {
        #region Constants

        /// <summary>
        /// Launch-intent extra holding a nested Intent to start once the tabs are built; OnCreate
        /// reads it as a parcelable and removes it.
        /// </summary>
        public const string INTENT_AFTER_INIT = "after_init";
        /// <summary>
        /// Boolean launch extra; OnResume uses it, together with the play-notification flag, to
        /// skip auto-sync for an unlimited subscription that has not expired.
        /// </summary>
        public const string INTENT_FROM_NOTIFICATION = "from_notification";
        public const string INTENT_FROM_PLAY_NOTIFICATION = "from_play_notification";
        /// <summary>
        /// Extra naming the tag of a tab that OnResume switches to once, then removes so a later
        /// resume does not repeat the switch.
        /// </summary>
        public const string TargetTab = "target_tab";

        #endregion

        #region Variables

        /// <summary>
        /// Holds the single live rating-stream subscription; assigning a new Disposable disposes
        /// the previous one, so OnPause/OnResume never stack subscriptions.
        /// </summary>
        private readonly SerialDisposable _bookProgressToRateAchievedSubscription = new();

        private readonly IBookRatingService _bookRatingService = IoCContainer.Instance.Resolve<IBookRatingService>();

        private CustomFragmentTabHost _tabHost;

        private TabWidget _tabWidget;

        /// <summary>
        /// Static, so it is shared by every instance and outlives re-creation. StartActivity and
        /// StartActivityForResult set it, OnResume consumes it, and OnCreate resets it on a fresh
        /// start.
        /// </summary>
        private static bool _navigatedBackFromAppActivity;
        /// <summary>
        /// Not read anywhere in this class; it is only carried across configuration changes through
        /// RetainObject.
        /// </summary>
        private bool? _retryRegisterCmg;
        /// <summary>
        /// Set when the Plus login ends positively but the user is not yet logged in, so that the
        /// UnlimitedPurchase result handler starts the purchase screen after the account merge.
        /// </summary>
        private bool _startUnlimitedPurchaseActivityAfterAccountMerge;

        /// <summary>
        /// Serialises FullRefresh runs so that overlapping calls cannot interleave the show/hide of
        /// the loading panel.
        /// </summary>
        private object _loadingPanelLock = new();
        private View _loadingPanel;
        #endregion

        #region Constructors

        public TabsFragmentActivity()
        {
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses when it wraps an existing Java instance of this
        /// activity.
        /// </summary>
        public TabsFragmentActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        #endregion

        #region Base activity props implementations

        /// <summary>
        /// The three login-attempt switches consulted by BaseActivity all return false for this
        /// activity.
        /// </summary>
        protected override bool TryLoginWithTalvoZo
        {
            get
            {
                return false;
            }
        }

        protected override bool TryLoginWithPlay
        {
            get { return false;
            }
        }

        protected override bool TryLoginWithBralelor
        {
            get { return false; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static request flag that other code can set; OnResume clears it and switches to the
        /// catalogue tab after a 100 ms delay.
        /// </summary>
        public static bool JumpToCatalogueOnResume { get; set; }

        /// <summary>
        /// These four lookups resolve fragments by the tags given to the tabs in OnCreate. Each
        /// returns null while no fragment with that tag is attached, which is why every caller uses
        /// ?. on the result.
        /// </summary>
        private CatalogueFragment CatalogueFragment => SupportFragmentManager.FindFragmentByTag("CatalogueFragment") as CatalogueFragment;

        private NotepadFragment NotepadFragment => SupportFragmentManager.FindFragmentByTag("NotepadFragment") as NotepadFragment;

        private ShelvesFragment ShelfsFragment => SupportFragmentManager.FindFragmentByTag("ShelvesFragment") as ShelvesFragment;

        private CategoryListFragment CategoryListFragment => SupportFragmentManager.FindFragmentByTag("CategoryListFragment") as CategoryListFragment;

        internal bool StartUnlimitedPurchaseActivityAfterPlusLogin { get; set; }

        // The shelf tab's list and view type, which ShelfsFragment keeps here across its views.
        internal ShelfViewModel ShelfViewModel { get; } = new ShelfViewModel();

        /// <summary>
        /// Handler bound to the thread that constructs the activity, which is the UI thread for an
        /// Android activity.
        /// </summary>
        internal Handler Handler { get; } = new Handler();

        /// <summary>
        /// Replaced from RetainObject after a configuration change so that catalogue state survives
        /// rotation; otherwise OnCreate creates it fresh.
        /// </summary>
        internal CatalogueViewModel CatalogueViewModel { get; set; }

        internal CatalogueViewModel CatalogueGridViewModel { get; set; }

        #endregion

        /// <summary>
        /// Lazily caches the loading-panel view on first access; it must not be read before
        /// SetContentView has run, or the lookup fails.
        /// </summary>
        private View LoadingPanel
        {
            get
            {
                if (_loadingPanel == null)
                    _loadingPanel = FindViewById(Resource.Id.LoadingPanelBookcase);
                return _loadingPanel;
            }
        }

        /// <summary>
        /// Only on devices without a touch screen, this flashes the loading panel for about 200 ms
        /// on a pool thread. The ManualResetEvent makes the worker wait until the UI thread has
        /// actually shown the panel before the 200 ms timer starts, and the lock keeps two calls
        /// from overlapping.
        /// </summary>
        private void FullRefresh()
        {
            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
                return;

            ThreadPool.QueueUserWorkItem(x =>
            {
                lock (_loadingPanelLock)
                {
                    var ev = new ManualResetEvent(false);
                    RunOnUiThread(() =>
                    {
                        LoadingPanel.Visibility = ViewStates.Visible;
                        ev.Set();
                    });
                    ev.WaitOne();
                    Thread.Sleep(200);
                    RunOnUiThread(() =>
                    {
                        LoadingPanel.Visibility = ViewStates.Gone;
                    });
                }
            });            
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A null bundle means a fresh start rather than a restore, so any navigated-back state
            // left in the static flag by a previous instance is dropped.
            if (savedInstanceState == null)
            {
                _navigatedBackFromAppActivity = false;
                global::Android.Util.Log.Verbose(Tag, $"OnCreate: _navigatedBackFromAppActivity {_navigatedBackFromAppActivity}");
            }

            // Non-null after a configuration change: the object built by
            // OnRetainCustomNonConfigurationInstance is read back so that view models and purchase
            // flags carry over.
            if (LastCustomNonConfigurationInstance != null)
            {
                var data = LastCustomNonConfigurationInstance as RetainObject;
                CatalogueViewModel = data.CatalogueViewModel;
                CatalogueGridViewModel = data.CatalogueGridViewModel;

                StartUnlimitedPurchaseActivityAfterPlusLogin = data.StartUnlimitedPurchaseActivityAfterPlusLogin;
                _startUnlimitedPurchaseActivityAfterAccountMerge = data.StartUnlimitedPurchaseActivityAfterAccountMerge;
                _retryRegisterCmg = data.RetryRegisterCmg;
            }
            else
            {
                CatalogueViewModel = new CatalogueViewModel();
                CatalogueGridViewModel = new CatalogueViewModel();
            }

            // When the base activity has not finished initialising, view models are set up but no
            // layout or tabs are built.
            if (!_initialized)
                return;

            SetContentView(Resource.Layout.TabsFragmentActivity);

            _tabWidget = FindViewById<TabWidget>(global::Android.Resource.Id.Tabs);

            var drawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.navigation_bg));
            drawable.SetTileModeXY(Shader.TileMode.Repeat, Shader.TileMode.Mirror);
            drawable.Gravity = GravityFlags.Bottom;
            // API 16 and later assign Background; older levels use the deprecated setter. Either
            // way the tiled navigation bitmap sits at the bottom of the tab bar.
            if ((int)Build.VERSION.SdkInt >= 16)
                _tabWidget.Background = drawable;
            else
                _tabWidget.SetBackgroundDrawable(drawable);
            drawable.Dispose();

            _tabHost = FindViewById<CustomFragmentTabHost>(global::Android.Resource.Id.TabHost);
            _tabHost.Setup(this, SupportFragmentManager, Resource.Id.RealTabContent);
            _tabHost.SetOnTabChangedListener(this);

            // On touch screens the tab host and widget are made non-focusable, so touches do not
            // leave a visible focus highlight; key-driven devices keep focus navigation.
            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                if(_tabHost != null)
                {
                    _tabHost.Focusable = false;
                    _tabHost.FocusableInTouchMode = false;
                }
                
                if(_tabWidget != null)
                {
                    _tabWidget.Focusable = false;
                    _tabWidget.FocusableInTouchMode = false;
                }
            }

            // One-shot flag: it is cleared before use, and the last opened book is reopened only
            // if its stored id still resolves to a VersionInfo.
            if (RalmetraApplication.OpenLastBookOnStart)
            {
                RalmetraApplication.OpenLastBookOnStart = false;

                if (ReaderConfig.Instance.ViewerSettings.IsLastBookVersionInfoIdSpecified)
                {
                    VersionInfo item = VersionInfo.getById(ReaderConfig.Instance.ViewerSettings.LastBookVersionInfoId.Value);
                    if (item != null)
                        OpenContent(item);
                }
            }

            // Tab order sets the indexes 0 to 3 that OnResume uses to relabel tabs, and these tag
            // strings must match the ones used by the fragment lookups, FragmentListScroll,
            // OnTabChanged and the SetCurrentTabByTag calls.
            _tabHost.AddTab(NewTabSpec(_tabHost, "MainScreenFragment", Resource.Drawable.ralmetra_btn_mylegimi_normal, StringResources.MainTabMyRalmetra), Java.Lang.Class.FromType(typeof(MainScreenFragment)), null);
            _tabHost.AddTab(NewTabSpec(_tabHost, "CatalogueFragment", Resource.Drawable.ralmetra_btn_catalog_normal, StringResources.MainTabCatalogue), Java.Lang.Class.FromType(typeof(CatalogueFragment)), null);
            _tabHost.AddTab(NewTabSpec(_tabHost, "ShelvesFragment", Resource.Drawable.ralmetra_btn_shelf_normal, StringResources.MainTabShelves), Java.Lang.Class.FromType(typeof(ShelvesFragment)), null);
            _tabHost.AddTab(NewTabSpec(_tabHost, "NotepadFragment", Resource.Drawable.ralmetra_btn_notes_normal, StringResources.MainTabNotepad), Java.Lang.Class.FromType(typeof(NotepadFragment)), null);

            // The after-init intent is handled only on a fresh start. Removing the extra stops a
            // re-created activity from launching it again, and it also means the HasExtra check in
            // OnResume sees no such extra afterwards.
            if (savedInstanceState == null)
            {
                if (Intent.GetParcelableExtra(INTENT_AFTER_INIT) is Intent intent)
                {
                    Intent.RemoveExtra(INTENT_AFTER_INIT);
                    // Only an intent whose component belongs to this app's package is started. The
                    // purchase screen is started for a BuyTab result, so that a successful
                    // purchase switches to the catalogue.
                    if (intent.Component == null || intent.Component.PackageName != PackageName)
                        global::Android.Util.Log.Warn(Tag, "OnCreate: ignoring after-init intent outside of application package");
                    else if (intent.Component.ClassName.EndsWith("UnlimitedPurchaseActivity"))
                        StartActivityForResult(intent, (int)RequestCodes.BuyTab);
                    else
                        StartActivity(intent);
                }
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Masking keeps the low 16 bits, so a request started by a fragment, which the support
            // FragmentActivity tags in the higher bits, still matches its RequestCodes case. For
            // example, 0x10000 plus a code reduces back to that code.
            var subRequest = requestCode & 0xffff;
            switch (subRequest)
            {
                case (int)RequestCodes.UnlimitedPurchase:
                    {
                        // After the account merge finishes, the purchase screen deferred by
                        // OnPlusLoginDialogDismissed is opened. The flag is cleared either way, so
                        // it can fire at most once per login.
                        if (_startUnlimitedPurchaseActivityAfterAccountMerge)
                        {
                            StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
                        }
                        _startUnlimitedPurchaseActivityAfterAccountMerge = false;
                        base.OnActivityResult(requestCode, resultCode, data);
                        break;
                    }
                // The BuyTab case does not reach the base handler. A successful purchase switches
                // to the catalogue tab 100 ms later, after the activity has resumed.
                case (int)RequestCodes.BuyTab:
                    if (resultCode == Result.Ok)
                    {
                        using var handler = new Handler();
                        handler.PostDelayed(() => _tabHost.SetCurrentTabByTag("CatalogueFragment"), 100);
                    }

                    break;
                default:
                    base.OnActivityResult(requestCode, resultCode, data);
                    break;
            }
        }

        private void RegisterCmg()
        {
        }

        /// <summary>
        /// Shows the rate-app dialog only once, and only when at least 10 hours (36000 s / 3600)
        /// were read in the last 30 days and no error was recorded in the last 30 days.
        /// </summary>
        private void TryAskForRate()
        {
            if (!RalmetraApplication.Settings.AskForRateShown)
            {
                if (TimeStatsInfo.TotalReadTime(DateTime.Now.Subtract(TimeSpan.FromDays(30))) / 3600 >= 10)
                {
                    if (DateTime.Now.Subtract(RalmetraApplication.Settings.LastErrorDate).TotalDays >= 30)
                    {
                        DialogService.ShowRateAppDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Packs state that must survive a configuration change into the object OnCreate reads back
        /// from LastCustomNonConfigurationInstance.
        /// </summary>
        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
            return new RetainObject
            {
                CatalogueViewModel = CatalogueViewModel,
                CatalogueGridViewModel = CatalogueGridViewModel,
                RecycleWrapper = _recycleWrapper,
                StartUnlimitedPurchaseActivityAfterPlusLogin = StartUnlimitedPurchaseActivityAfterPlusLogin,
                StartUnlimitedPurchaseActivityAfterAccountMerge = _startUnlimitedPurchaseActivityAfterAccountMerge,
                RetryRegisterCmg = _retryRegisterCmg
            };
        }

        protected override void OnPause()
        {
            base.OnPause();
            RalmetraApplication.IsTabsActivityActive = false;
            // Blocks tab switches while paused; OnResume re-enables them before it applies any
            // pending tab change.
            _tabHost.CanTabBeChanged = false;
            // Replacing the subscription with Disposable.Empty disposes the current one, so no
            // rating dialog is raised while the activity is not in front.
            _bookProgressToRateAchievedSubscription.Disposable = Disposable.Empty;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Attaching to merge playing tasks from play and local sources 
            IoCContainer.Instance.Resolve<ISynchrobooksService>().ListenToSynchrobooksMerged();

            FullRefresh();
            RalmetraApplication.IsTabsActivityActive = true;
            _tabHost.CanTabBeChanged = true;
            // When the tab host flagged a pending change, an explicit TargetTab extra wins and is
            // applied after 100 ms. Otherwise the current tab's change handling is replayed so
            // that it runs now that changes are allowed.
            if (_tabHost.RequireTabChange)
            {
                string targetTab = Intent.GetStringExtra(TargetTab);
                if (!string.IsNullOrEmpty(targetTab))
                {
                    Intent.RemoveExtra(TargetTab);
                    using var handler = new Handler();
                    handler.PostDelayed(() =>
                    {
                        _tabHost.SetCurrentTabByTag(targetTab);
                    }, 100);
                }
                else
                    _tabHost.OnTabChanged(_tabHost.CurrentTabTag);
            }

            (_tabWidget.GetChildTabViewAt(0).FindViewById<TextView>(Resource.Id.tabText)).Text = StringResources.MainTabMyRalmetra;
            (_tabWidget.GetChildTabViewAt(1).FindViewById<TextView>(Resource.Id.tabText)).Text = StringResources.MainTabCatalogue;
            (_tabWidget.GetChildTabViewAt(2).FindViewById<TextView>(Resource.Id.tabText)).Text = StringResources.MainTabShelves;
            (_tabWidget.GetChildTabViewAt(3).FindViewById<TextView>(Resource.Id.tabText)).Text = StringResources.MainTabNotepad;

            BlackBox.SendPendingReports();

            if (JumpToCatalogueOnResume)
            {
                JumpToCatalogueOnResume = false;
                using var handler = new Handler();
                handler.PostDelayed(() =>
                {
                    _tabHost.SetCurrentTabByTag("CatalogueFragment");
                }, 100);
            }

            // Returning from an activity this one launched: the notification extras are dropped
            // and the flag is reset, and no auto-sync runs on this resume.
            if (_navigatedBackFromAppActivity)
            {
                Intent.RemoveExtra(INTENT_FROM_NOTIFICATION);
                Intent.RemoveExtra(INTENT_FROM_PLAY_NOTIFICATION);
                _navigatedBackFromAppActivity = false;
            }
            else
            {
                // Sync runs only when the reader is activated. For example, an after-init launch
                // from a notification while the local unlimited expiry is still in the future
                // skips the sync, whereas the same launch after expiry still syncs.
                var allowAutoSync = ReaderConfig.Instance.IsActivated;

                if (allowAutoSync && Intent.HasExtra(INTENT_AFTER_INIT))
                {
                    if (Intent.GetBooleanExtra(INTENT_FROM_NOTIFICATION, false) ||
                        Intent.GetBooleanExtra(INTENT_FROM_PLAY_NOTIFICATION, false))
                    {
                        if (ReaderConfig.Instance.GetCurrentUnlimitedState().LocalExpirationTime > DateTime.Now)
                            allowAutoSync = false;
                    }
                }

                if (allowAutoSync)
                    SyncService.Sync(ApplicationContext);
            }

            RegisterCmg();

            // Re-subscribed on each resume; the SerialDisposable releases the old subscription
            // first.
            _bookProgressToRateAchievedSubscription.Disposable = _bookRatingService.BookProgressToRateAchievedStream.Subscribe(OnBookProgressToRateAchieved);
        }

        /// <summary>
        /// Looks up the book that reached the rating threshold and offers the rating dialog, unless
        /// the book was already rated or another dialog is open. The book is marked as having shown
        /// the dialog right away, before the user answers, so cancelling does not bring the prompt
        /// back.
        /// </summary>
        private void OnBookProgressToRateAchieved(long id)
        {
            VersionInfo versionInfo = VersionInfo.getById(id);

            LogService.Debug(Tag, $"Total pages for id {id} ={versionInfo.TotalRalmetraPages}");

            if (versionInfo.RatingDialogShown || DialogService.IsDialogShown)
                return;

            // The dialog result is observed on the UI scheduler; a cancelled result stores
            // nothing, and any other result saves the chosen rating for this id.
            DialogService.ShowUserRatingDialog(versionInfo.IconUrl)
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(result =>
                {
                    if (result.Cancelled)
                        return;

                    _bookRatingService.SetUserRating(id, result.UserRating);

                    LogService.LogEvent(Tag, $"Item with id = {id} has new user rating {result.UserRating}");
                });
            _bookRatingService.SetUserRatingDialogWasShown(id);
        }

        protected override void OnNewIntent(Intent intent)
        {
            global::Android.Util.Log.Verbose(Tag, $"OnNewIntent: _navigatedBackFromAppActivity {_navigatedBackFromAppActivity}");
            base.OnNewIntent(intent);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();

            HideSoftKeyboard(_tabHost);
        }

        /// <summary>
        /// Builds a tab indicator from the MainTabIndicator layout. It is inflated against the tab
        /// widget for layout params but not attached, since SetIndicator attaches it. Dispose on
        /// the icon and text views only releases their managed wrappers after they have been
        /// configured.
        /// </summary>
        private TabHost.TabSpec NewTabSpec(TabHost tabhost, string tag, int icon_resource, string label)
        {
            TabHost.TabSpec tabSpec = tabhost.NewTabSpec(tag);
            
            View view = LayoutInflater.From(this).Inflate(Resource.Layout.MainTabIndicator, _tabWidget, false);
            
            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                view.Focusable = false;
                view.FocusableInTouchMode = false;
            }
            
            ImageView icon = view.FindViewById<ImageView>(Resource.Id.tabIcon);
            icon.SetImageResource(icon_resource);
            icon.Dispose();

            TextView textView = view.FindViewById<TextView>(Resource.Id.tabText);
            textView.Text = label;
            textView.SetTextColor(global::Android.Graphics.Color.Black);
            // InkBook devices get a fixed 11 sp label; other devices take the size from the
            // tabs_text_size dimension.
            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsInkBook)
            {
                textView.SetTextSize(global::Android.Util.ComplexUnitType.Sp, 11);
            }
            else
            {
                textView.SetTextSize(global::Android.Util.ComplexUnitType.Dip, Resources.GetDimension(Resource.Dimension.tabs_text_size));
            }
            textView.Typeface = Typeface.DefaultBold;
            textView.Dispose();
            tabSpec.SetIndicator(view);

            return tabSpec;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            global::Android.Util.Log.Verbose(Tag, $"OnSaveInstanceState: _navigatedBackFromAppActivity {_navigatedBackFromAppActivity}");
            base.OnSaveInstanceState(outState);
        }

        /// <summary><para>Remap volume keys when in non-touch device</para></summary>
        /// <param name="e">Key event being dispatched</param>
        /// <returns>True if the key has been handled so no other processing is neccessary</returns>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Without a touch screen, PageUp and PageDown step between tabs on key-down and
            // consume the event, while Button15 moves focus to the shelves top bar and consumes
            // both key-down and key-up.
            if (!Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                switch (e.KeyCode)
                {
                    case Keycode.PageUp:
                        if (_tabHost.CurrentTab > 0 && e.Action == KeyEventActions.Down)
                        {
                            _tabHost.CurrentTab--;
                            return true;
                        }

                        break;
                    case Keycode.PageDown:
                        if (_tabHost.CurrentTab < 1 && e.Action == KeyEventActions.Down)
                        {
                            _tabHost.CurrentTab++;
                            return true;
                        }

                        break;
                    case Keycode.Button15:
                        if (e.Action == KeyEventActions.Down)
                        {
                            ShelvesFragment shelvesFragment = ((ShelvesFragment)SupportFragmentManager.FindFragmentByTag("ShelvesFragment"));
                            shelvesFragment?.FocusOnTopBar();
                        }
                        return true;
                }

                return base.DispatchKeyEvent(e);
            }
            // With a touch screen, the page keys scroll the current tab's list on key-down and are
            // always consumed, so key-up never reaches the base.
            switch (e.KeyCode)
            {
                case Keycode.PageUp:
                    {
                        if (e.Action == KeyEventActions.Down)
                        {
                            CurrentFragmentScrollUp();
                        }
                        return true;
                    }
                case Keycode.PageDown:
                    {
                        if (e.Action == KeyEventActions.Down)
                        {
                            CurrentFragmentScrollDown();
                        }
                        return true;
                    }

                // On the listed e-reader models the volume keys reuse the page-key handling; on
                // other devices they fall through to the base dispatch.
                case Keycode.VolumeUp: // Is inkbook
                    {
                        if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsInkBook || Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is67Carta2Plus || 
                            Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is67CartaPlus || Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is76CartaPlus )
                        {
                            goto case Keycode.PageUp;
                        }
                        break;
                    }
                case Keycode.VolumeDown: // Is inkbook
                    {
                        if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsInkBook || 
                            Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is67Carta2Plus || 
                            Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is67CartaPlus ||
                            Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.Is76CartaPlus 
                            )
                        {
                            goto case Keycode.PageDown;
                        }
                        break;
                    }
            }

            // Unhandled keys go to the base dispatch, and focus is then cleared so that no focus
            // highlight stays on screen.
            bool ret = base.DispatchKeyEvent(e);

            ClearFocus();

            return ret;
        }

        /// <summary>
        /// On touch screens focus is cleared after every key-up and key-down, once base handling
        /// has produced its result.
        /// </summary>
        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            bool result = base.OnKeyUp(keyCode, e);

            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                ClearFocus();
            }

            return result;
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            bool result = base.OnKeyDown(keyCode, e);
            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                ClearFocus();
            }

            return result;
        }

        protected override void OnDeviceRecycled(object sender, RecycleResponse response)
        {
            base.OnDeviceRecycled(sender, response);
            // After the base handles a recycle response, a sync is forced, passing true as the
            // second argument.
            SyncService.Sync(ApplicationContext, true);
        }

        public override void OnPlusLoginDialogDismissed(DialogResult result)
        {
            // A positive result opens the purchase screen at once if the user is logged in;
            // otherwise it is deferred until the UnlimitedPurchase result arrives. Any other
            // result cancels the deferral.
            if (result == DialogResult.Positive)
            {
                if (ReaderConfig.Instance.IsLoggedInRalmetra)
                {
                    StartUnlimitedPurchaseActivity(RequestCodes.UnlimitedBuyRequest);
                }
                else
                {
                    _startUnlimitedPurchaseActivityAfterAccountMerge = true;
                }
            }
            else
            {
                _startUnlimitedPurchaseActivityAfterAccountMerge = false;
            }
        }

        /// <summary>
        /// Both launch overrides set the static flag before starting, so that the resume after
        /// returning skips auto-sync and clears notification extras.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            _navigatedBackFromAppActivity = true;
            global::Android.Util.Log.Verbose(Tag, $"StartActivity: _navigatedBackFromAppActivity {_navigatedBackFromAppActivity}");
            base.StartActivity(intent);
        }

        public override void StartActivityForResult(Intent intent, int requestCode)
        {
            _navigatedBackFromAppActivity = true;
            global::Android.Util.Log.Verbose(Tag, $"StartActivityForResult: _navigatedBackFromAppActivity {_navigatedBackFromAppActivity}");
            base.StartActivityForResult(intent, requestCode);
        }

        #region IShelfCommandHandler members

        public void BackRequested()
        {
            ShelfsFragment?.BackRequest();
        }

        public void EditShelfRequested()
        {
            ShelfsFragment?.EditRequest();
        }

        #endregion

        #region ICategoryListCommandHandler members
        private void SetTabWidgetEnabled(bool enabled)
        {
            Log.Verbose(this, $"SetTabWidgetEnabled enabled:{enabled}");
        }

        /// <summary>
        /// Fired once the category list is visible; the catalogue fragment is told to adjust and
        /// the tab widget toggle is called with false, mirrored by true in CategoryListHidden.
        /// </summary>
        public void CategoryListShown()
        {
            Log.Verbose(this, $"CategoryListShown");

            CatalogueFragment?.AfterShowCategoriesList();

            SetTabWidgetEnabled(false);
        }
        
        public void CategoryListHidden()
        {
            CatalogueFragment?.AfterHideCategoriesList();

            SetTabWidgetEnabled(true);
        }

        public void CategoryListSelectionChange(long id)
        {
            CatalogueFragment?.PerformCategoryClickItem(id);
        }

        /// <summary>
        /// Requests start the category list's show or hide animation; the matching Shown or Hidden
        /// callback follows once it completes.
        /// </summary>
        public void CategoryListShowRequest()
        {
            CategoryListFragment?.StartShowAnimation();

            SetTabWidgetEnabled(false);
        }

        public void CategoryListHideRequest()
        {
            CategoryListFragment?.StartHideAnimation();

            SetTabWidgetEnabled(true);
        }

        #endregion
        /// <summary>
        /// Applies a scroll action to the fragment of the current tab. Only the catalogue, shelves
        /// and notepad tabs are handled; on the MainScreenFragment tab, or before the tab host
        /// exists, nothing happens.
        /// </summary>
        private void FragmentListScroll(Action<IScrollableFragment> action)
        {
            if (_tabHost == null)
                return;
            switch (_tabHost.CurrentTabTag)
            {
                case "CatalogueFragment":
                    {
                        action?.Invoke(CatalogueFragment);
                        break;
                    }
                case "ShelvesFragment":
                    {
                        action?.Invoke(ShelfsFragment);
                        break;
                    }
                case "NotepadFragment":
                    {
                        action?.Invoke(NotepadFragment);
                        break;
                    }
            }
        }

        public void CurrentFragmentScrollUp()
        {
            FragmentListScroll(frag =>
            {
                frag.ScrollUp();
            });
        }

        public void CurrentFragmentScrollDown()
        {
            FragmentListScroll(frag =>
            {
                frag.ScrollDown();
            });
        }

        /// <summary>
        /// Relays the grid's attach and detach to the catalogue fragment, which owns the grid.
        /// </summary>
        public void OnCatalogueGridAttach(CatalogueGridFragment fragment)
        {
            CatalogueFragment?.OnCatalogueGridAttach(fragment);
        }

        public void OnCatalogueGridDetach()
        {
            CatalogueFragment?.OnCatalogueGridDetach();
        }


        #region CatalogueTopBar.ICatalogueTopBarHandler members

        /// <summary>
        /// Disables the tab widget, as with CategoryListShowRequest, and then lets the catalogue
        /// fragment open its categories.
        /// </summary>
        public void OnCatalogueTopBarCategoriesButtonClick()
        {
            Log.Verbose(this, $"OnCatalogueTopBarCategoriesButtonClick");
            SetTabWidgetEnabled(false);
            CatalogueFragment?.OnCatalogueTopBarCategoriesButtonClick();
        }

        public void OnCatalogueTopBarSearchRequest(string query)
        {
            CatalogueFragment?.OnCatalogueTopBarSearchRequest(query);
        }

        public void OnCatalogueTopBarBackButtonClick()
        {
            CatalogueFragment?.OnCatalogueTopBarBackButtonClick();
        }

        #endregion

        #region Tab change

        /// <summary>
        /// Hides the keyboard on every tab switch. Entering the catalogue refreshes the account
        /// balance at most once a minute and never while an update is already running: last updated
        /// 30 s ago means no call, 90 s ago or never means a call.
        /// </summary>
        public void OnTabChanged(string tabId)
        {
            HideSoftKeyboard(_tabHost);

            if(tabId == "CatalogueFragment")
            {
                var syncManager = IoCContainer.Instance.Resolve<ISyncManager>();
                if(!syncManager.IsUpdatingAccountBalance) 
                {
                    bool updateAccountBalance =
                        !syncManager.LastAccountBalanceUpdate.HasValue ||
                            (
                                syncManager.LastAccountBalanceUpdate.HasValue
                                && (DateTime.Now - syncManager.LastAccountBalanceUpdate.Value).TotalMinutes >= 1
                             );

                    if (updateAccountBalance)
                    {
                        syncManager.UpdateAccountBalanceAsync();
                    }
                }
            }


            if (Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsTouchScreen)
            {
                ClearFocus();
            }
        }

        #endregion
        
        #region NotepadFragment.INotepadFragmentListener members

        /// <summary>
        /// Asks for confirmation before removing a bookmark; only a positive answer deletes it and
        /// refreshes the notepad's bookmark list.
        /// </summary>
        public void DeleteBookmark(IBookmark bookmark)
        {
            var title = string.Format(StringResources.remove_bookmark_ack, bookmark.Name);
            DialogService.ShowMessageDialog(title, StringResources.Yes, StringResources.No)
                .Subscribe(result =>
                {
                    if (result == DialogResult.Positive)
                    {
                        UserItem.remove(NotesTab.BOOKMARKS, bookmark);
                        NotepadFragment?.UpdateBookmarks();
                    }
                });
        }

        public void DeleteQuote(IQuote quote)
        {
            // Long quote text is cut for the prompt: more than 60 characters keeps the first 60
            // plus "...", so a 100-character quote shows 63 characters. Null or empty text is
            // passed through unchanged.
            var text = !string.IsNullOrEmpty(quote.Text) && quote.Text.Length > 60
                ? quote.Text.Substring(0, 60) + "..."
                : quote.Text;

            var title = string.Format(StringResources.remove_quote_ack, text);

            DialogService.ShowMessageDialog(title, StringResources.Yes, StringResources.No)
                .Subscribe(result =>
                {
                    if (result == DialogResult.Positive)
                    {
                        UserItem.remove(NotesTab.QUOTES, quote);
                        NotepadFragment?.UpdateQuotes();
                    }
                });
        }

        /// <summary>
        /// Opens a downloaded book at the item's text position and logs a bookmark or quote event.
        /// If the book is not downloaded and no download for it is running, it offers to download
        /// it; while one is running, nothing happens.
        /// </summary>
        public void GotoPosition(IDocumentLinkedItem item)
        {
            if (item.DocumentVersion != null)
            {
                VersionInfo versionInfo = item.DocumentVersion;
                //allow only download
                if (item.DocumentVersion.HasDownloadedContent())
                {
                    OpenContent(versionInfo, item.TextStart);
                    if (item is IBookmark)
                        RalmetraApplication.GASendEvent("Notepad", "GotoBookmark", versionInfo.DocumentName);
                    else if (item is IQuote)
                        RalmetraApplication.GASendEvent("Notepad", "GotoQuote", versionInfo.DocumentName);
                }

                else if (!BookDownloadService.IsProcessingDocWithId(versionInfo.DocumentId))
                {
                    var title = string.Format(StringResources.lazy_download_start, versionInfo.DocumentName);
                    DialogService.ShowMessageDialog(title, StringResources.Yes, StringResources.No)
                        .Subscribe(result =>
                        {
                            if (result == DialogResult.Positive)
                            {
                                // The version is re-read by id after confirmation, since it may
                                // have been deleted meanwhile. It is restored from trash before
                                // the download is started.
                                var currentVersionInfo = Reader.Db.Documents.VersionInfo.getById(versionInfo.Id);
                                if (currentVersionInfo != null)
                                {
                                    ShelfUtils.TryRestoreFromTrash(this, currentVersionInfo);
                                    BookDownloadService.DownloadBook(this, currentVersionInfo.Id);
                                }
                            }
                        });
                }
            }
        }

        #endregion

        #region Retain object

        /// <summary>
        /// State carried across a configuration change, extending the base retain object that also
        /// holds the recycle wrapper.
        /// </summary>
        public class RetainObject : BaseActivityRetainObject
        {
            public CatalogueViewModel CatalogueViewModel { get; set; }

            public CatalogueViewModel CatalogueGridViewModel { get; set; }

            public bool StartUnlimitedPurchaseActivityAfterPlusLogin { get; set; }

            public bool StartUnlimitedPurchaseActivityAfterAccountMerge { get; set; }

            public bool? RetryRegisterCmg { get; set; }
        }

        #endregion
    }
}
