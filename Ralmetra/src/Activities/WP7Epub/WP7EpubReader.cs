/*
 * Hosts the EPUB reading screen: a web view renders the book, and the activity wires it to a
 * JavaScript bridge, a chrome client, toolbar buttons, a selection overlay and the remote
 * reading-position service. OnCreate reads intent extras and any state carried over from the
 * previous instance, lets the base activity initialize, then builds the web view plumbing and
 * either loads the book or imports an external file. OnResume decides whether to ask the position
 * service for a remote position. A result that differs from the local one is parked in a static
 * field and offered through a dialog polled every three seconds. OnPause stops that stream, saves
 * reading-time statistics, sends the position and may trigger the rating prompt.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V4.App;
using Ralmetra.Ads;
using Ralmetra.Api.Model.Model;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Utils.Diag;
using Log = Ralmetra.Core.Utils.Diag.Log;
using Ralmetra.Droid.Native.Activities;
using Ralmetra.Droid.Util;
using Ralmetra.Droid.Util.Extensions;
using Ralmetra.Mobile;
using ErrorEventArgs=Ralmetra.Reader.Db.UserItems.ErrorEventArgs;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.State;
using Ralmetra.Reader.Db.Translations;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Preferences;
using Ralmetra.Reader.Utils.Book;
using Ralmetra.Resources;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.ViewModel;
using Ralmetra.WindowsPhone.Main.Epub;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Controls;

using Ralmetra.Extensions;
using Ralmetra.Reader.Utils.Extensions;
using Ralmetra.Presentation.Presenters.Reader.Base;
using Ralmetra.Presentation.Models.Book.Body.Mapping;
using Ralmetra.Presentation.Models.Book.Body;
using Ralmetra.Presentation.Models.State;
using Ralmetra.Presentation.Presenters.Reader;
using Ralmetra.Reader.Core.Comm.Data;
using Ralmetra.Reader.Core.Epub.Reader.Container;
using Ralmetra.Presentation.UseCase.Reader.Readability;
using Ralmetra.Reader.Utils.Counters;
using Ralmetra.Reader.Compatibility;
using Ralmetra.Presentation.Presenters.Reader.BookSearch;
using Ralmetra.Droid.Native.Fragments;
using Ralmetra.Presentation.Models.Book;
using Ralmetra.Presentation.Models.Book.Text;
using AdsApplication = Ralmetra.Ads.Application;
using Ralmetra.Core.Epub.OPS;
using Ralmetra.Core.Epub.Text;
using Ralmetra.Mobile.Db;
using Ralmetra.Reader.Db.IoC;
using Ralmetra.Droid.Native.DB;
using Ralmetra.Core.Utils.Time;
using Ralmetra.Droid.Native.Util;
using Ralmetra.AudioPlayer.Views;
using Ralmetra.Mobile.AudioPlayer.Player;
using Ralmetra.Droid.Native.Unlimited.Activities;
using Ralmetra.Droid.Native.Unlimited.AppSettings;
using Completion = System.Action;
using Ralmetra.Reader.Db.Epub;
using Ralmetra.Droid.Native.Fragments.ReaderAdsFragments;
using Ralmetra.Droid.Native.Fragments.ReaderToaster;
using Ralmetra.Fragments;
using Ralmetra.Droid.Native.Fragments.ReaderPopup;
using Ralmetra.Presentation.Services;
using Ralmetra.Presentation.Services.ServiceApi.V8;
using Ralmetra.Droid.Native.Unlimited.Fragments.ReaderAdsFragments;
using Ralmetra.Droid.Native.Unlimited.Fragments.BookContent;
using Ralmetra.Droid.Native.Unlimited.Extensions;
using Ralmetra.Reader.Utils.Preferences.V8;
using Environment = Ralmetra.Core.Utils.Environment;
using Ralmetra.Reader.Core.Comm.Client;
using Ralmetra.Reader.Core.Comm.Client.Tokens;
using Ralmetra.ViewModel.People;
using Ralmetra.Reader.Utils.Business;
using Ralmetra.Droid.Native.WebView;
using Ralmetra.Reader.Db.Core;
using Ralmetra.Droid.Native.Unlimited.Domain.Core.Dto;
using Ralmetra.Reader.Db.Core.Cache;
using Ralmetra.Droid.Core.Model;
using Ralmetra.Droid.Native.Unlimited.Authentication;
using Ralmetra.Reader.Db.State.V8;
using Ralmetra.Droid.Native;
using Ralmetra.Droid.Native.Unlimited;

namespace Ralmetra.Activities.WP7Epub {
	[Activity (Name = "ralmetra.activities.wp7epub.WP7EpubReader")]
	public partial class WP7EpubReader: ReadActivity,
		BookSearchFragment.IBookSearchFragmentListener,
    BookImageZoomFragment.IBookImageZoomFragmentListener
    {
		#region MembersPRIVATE

        /// <summary>
        /// Set after the first remote-position request in OnResume and carried across recreation by
        /// the stored state. Once true, later requests pass a one-minute interval instead of zero.
        /// </summary>
        private bool _wasRemotePositionRetrived;
        /// <summary>
        /// Comes from the "DontSyncOnOpen" intent extra and is consumed by the first OnResume.
        /// Together with _dontSyncValidUntil it can suppress one remote-position request.
        /// </summary>
        private bool _dontSyncAfterLoad;

        /// <summary>
        /// Backing field for the lazily created Webview property; each activity instance builds its
        /// own view.
        /// </summary>
        private WP7WebView _webView;

        private EpubControler _controler;

        private TimeMeasureHelper _timeStats;

        /// <summary>
        /// Object handed back through LastCustomNonConfigurationInstance when the activity is
        /// recreated. OnCreate copies search state, table of contents, position flags, controller,
        /// images, command parser and back stack from it.
        /// </summary>
        private WP7ReaderState _storedState;
        private bool _restoreSearchBar;
        private RalmetraJSInterface _jsInterface;
        private CustomWebViewClient _webViewClient;
        private Handler _handler;
        private long _epubId;
        private int _wordsTillChapterEnd;
        private int _bookReadProgress;
        /// <summary>
        /// Static, so the value outlives a recreated activity instance. OnPause stamps it and
        /// OnResume measures the gap to spot a quick pause/resume around a rotation.
        /// </summary>
        private static DateTime? _lastOnPauseEvent;
        /// <summary>
        /// Counts non-forced FullRefresh requests that passed the one-second throttle; it is reset
        /// to zero whenever a refresh actually runs.
        /// </summary>
        private int _fullRefreshCounter;
        /// <summary>
        /// Static slot for a remote position that differs from the local one. While it has a value,
        /// the polling set up by ShowPositionChooseDialogIfPossible may show the choose dialog.
        /// </summary>
        private static long? _remotePosition;
        private bool _willBeRecreated;
        private volatile bool _disposing;
        private WP7ChromeClient _chromeClient;
        /// <summary>
        /// Reused from the stored state when available, otherwise created in OnCreate. Both the JS
        /// interface and the chrome client are built around this one instance.
        /// </summary>
        private AndroidBrowserCommandParser _commandParser;
        private bool _loadReady;
        private string _epubTitle;
        private IVersionInfo _openedEpub;

        private const string BASE_URL = "file:///android_asset/";

		#endregion

        #region T11

        private Chapter[] _toc;

        private ProcessedChapter _currentChapter;

        private ProcessedChapter _previousChapter;

        private EpubContainer _epub;

        private long _currPositionInChapter;

        private int _currPageInChapter;

        private int _totalPagesInChunk;

        private int _currPageInChunk;

        private object _onChapterLoadedArg;

        private Action<object> _runOnChapterLoaded;

        private Timer _loadTimer;

        private bool reloadHtml;

        private bool _chapterLoadInProgress;
        private const int LOAD_POS_CHECK_ANCHOR = -2;
        private const int GOTO_END = -3;
        private const string Host = "localhost";
        private bool _cmdParserJsCallbacksInitialized;
        private DateTime _pageDisplayedTime;
        private bool _forceRunOnChapterLoaded;
        private bool _loadingChapter;
        private bool _hideProgressOnPageChanged;
        private bool _viewerInitialized;
        private bool _positionModified;
        private long? _lastPosEncoded;

        private bool _processingLink;
        private const string MailProtoPrefix = "mailto:";

        private string _visibleRangeToken;
        private bool _visibleRangeValid;
        private int _visibleRangeFirstIdx;
        private int _visibleRangeLastIdx;
        private bool _inSelectionMode;
        private bool _trackingSelectionChange;

        private float _prevMousePosY;
        private bool _markBarInitialized;
        private int _highlightCount;
        private DateTime _lastSelectionMove;
        private int _consecutiveErrCount;
        private const int MaxConsecutiveErrorCount = 5;

        #endregion

        #region BackStackImplementation
        private int _currPageNumber;
        private bool _ignoreBackStack;
        /// <summary>
        /// Initial capacity given to _goBackStack when OnCreate has to create it.
        /// </summary>
        private const int MaxBackStack = 16;
        /// <summary>
        /// Positions restored from the stored state or started empty. At creation the GoBackButton
        /// is enabled only if it already holds entries.
        /// </summary>
        private List<long> _goBackStack;

        #endregion

        #region UIRefreshImplementation

        private int _browserHeight;
        private int _browserWidth;
        private bool _webviewSizeChanged;
        private int _webViewTop;
        private List<TableOfContentsItem> _tocItems;
        private Bitmap _cachedCoverImage;
        private bool _refreshPageCount;
        private bool _updatingFont;
        private Bitmap _zoomedImage;
        private bool _restorePopupOnHideProgress;
        private bool _showFontFaceSetupOnHideProgress;
        #endregion

        #region UserActionsMadeDuringImport
        private const int MAX_ACTIONS = 1024;

        #endregion
        
        private WP7SearchState _searchState;
        private bool _searchInitialized;

        private Task<int> _bookmarkManagerLoadTask;

	    private BookmarkManager _bookmarkManager;
	    private List<Ralmetra.Reader.Db.UserItems.IBookmark> _currentPageBookmarks;
	    private bool _showBookmarkButton;

        private int _totalPagesInBook;

	    private TimeSpan SendPositionDelay => TimeSpan.FromMinutes(3);

		/// <summary>
		/// Uses the runtime type, so a subclass reports its own type name.
		/// </summary>
		string Tag
		{
			get
			{
				return GetType().ToString();
			}
		}
	    /// <summary>
	    /// Like the other view properties below, each access does a fresh FindViewById lookup and
	    /// nothing is cached.
	    /// </summary>
	    private ImageView LastLineFixer
	    {
	        get { return FindViewById<ImageView>(Resource.Id.LastLineFixer); }
	    }

	    private View LoadingPanel
	    {
	        get { return FindViewById<View>(Resource.Id.LoadingPanel); }
	    }

	    private FrameLayout WebViewContainer
	    {
	        get { return FindViewById<FrameLayout>(Resource.Id.WebViewContainer); }
	    }

	    /// <summary>
	    /// The first access creates the view with the application context and turns both scrollbars
	    /// off. ContentView also returns this property, so a base-class read creates the view as
	    /// well.
	    /// </summary>
	    protected WP7WebView Webview
        {
            get
            {
                if (_webView == null)
                {
                    _webView = new WP7WebView(ApplicationContext);
                    _webView.VerticalScrollBarEnabled = false;
                    _webView.HorizontalScrollBarEnabled = false;
                }
                return _webView;
            }
        }

        private ImageButton GoBackButton
        {
            get
            {
                return FindViewById<ImageButton>(Resource.Id.GoBackButton);
            }
        }

	    private ImageButton SearchButton
        {
            get
            {
                return FindViewById<ImageButton>(Resource.Id.SearchButton);

            }
        }

        private ImageButton AddBookmarkButton
        {
            get
            {
                return FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
            }
        }

	    private ViewGroup FragmentRoot
	    {
	        get { return FindViewById<ViewGroup>(Resource.Id.FragmentRoot); }
	    }

	    private TextView ChapterTitle
        {
            get
            {
                return FindViewById<TextView>(Resource.Id.ChapterTitle);
            }
        }

        private TextView BookProgress
        {
            get
            {
                return FindViewById<TextView>(Resource.Id.BookProgress);
            }
        }

        private SelectionOverlayView SelectionOverlay
        {
            get
            {
                return FindViewById<SelectionOverlayView>(Resource.Id.SelectionOverlay);
            }
        }

        private InterceptTouchRelativeLayout WebWrapper
        {
            get { return FindViewById<InterceptTouchRelativeLayout>(Resource.Id.WebWrapper); }
        }

        private ImageButton SwitchPresentationModeButton
        {
            get
            {
                return FindViewById<ImageButton>(Resource.Id.SwitchPresentationMode);
            }
        }

        protected override View ContentView
        {
            get { return Webview; }
        }

	    protected override int Layout
	    {
	        get { return Resource.Layout.wp7epubreader; }
	    }

	    private View MarginTop
	    {
	        get { return FindViewById<View>(Resource.Id.TopMargin); }
	    }

	    private View MarginBottom
	    {
	        get { return FindViewById<View>(Resource.Id.BottomMargin); }
	    }

	    private View MarginLeft
	    {
	        get { return FindViewById<View>(Resource.Id.LeftMargin); }
	    }

	    private View MarginRight
	    {
	        get { return FindViewById<View>(Resource.Id.RightMargin); }
	    }

        /// <summary>
        /// False when there is no fragment manager or no fragment tagged "BookSearchFragment", and
        /// also when that fragment is detached.
        /// </summary>
        protected bool IsSearchVisible
        {
            get { return SearchFragment != null && !SearchFragment.IsDetached; }
        }

        protected BookSearchFragment SearchFragment
        {
            get
            {
                return SupportFragmentManager?.FindFragmentByTag("BookSearchFragment") as BookSearchFragment;
            }
        }

        /// <summary>
        /// Hides the base-class members of the same names and looks the fragment up by the
        /// "BookImageZoomFragment" tag.
        /// </summary>
        protected new bool IsImageZoomVisible
        {
            get { return ImageZoomFragment != null && !ImageZoomFragment.IsDetached; }
        }

        protected new BookImageZoomFragment ImageZoomFragment => SupportFragmentManager.FindFragmentByTag("BookImageZoomFragment") as BookImageZoomFragment;

        #region T11
        /// <summary>
        /// Get current content font size scale
        /// </summary>
        protected float ContentFontSizeScale
        {
            get
            {
                // Scale relative to the 160 dpi baseline density, e.g. 320 dpi gives 2.0 and 240
                // dpi gives 1.5.
                return (int)Resources.DisplayMetrics.DensityDpi / 160f;
            }
        }

        /// <summary>
        /// Get current content font size
        /// </summary>
        protected int ContentFontSize
        {
            get
            {
                // Scaled size truncated to an int, e.g. scale 1.5 with a configured size of 15
                // gives 22.5, which becomes 22.
                return (int)(ContentFontSizeScale * Config.Instance.GuiSettings.FontSize);
            }
        }

        /// <summary>
        /// Throttled screen refresh. A non-forced call within one second of the previous request is
        /// dropped without counting. Otherwise the counter grows, and the refresh runs once it
        /// reaches 5 (EinkFullRefresh on) or 10 (off). A forced call skips both checks and also
        /// resets the counter. Example with EinkFullRefresh on: five requests at least a second
        /// apart make the fifth one refresh.
        /// </summary>
        protected void FullRefresh(bool force = false)
        {
            if (!force)
            {
                if ((DateTime.Now - _lastFullRefreshReq).TotalSeconds < 1)
                {
                    return;
                }

                _fullRefreshCounter++;
            }


            // Forced calls update the timestamp too, so they also open a new one-second window
            // that non-forced calls must wait out.
            _lastFullRefreshReq = DateTime.Now;
            int maxFullRefreshCounter = Config.Instance.ViewerSettings.EinkFullRefresh ? 5 : 10;
            if ((_fullRefreshCounter >= maxFullRefreshCounter) || force)
            {
                _fullRefreshCounter = 0;

                // On InkBook hardware the refresh is requested by invalidating the window's decor
                // view with the given rectangle.
                if (DeviceHardwareUtils.IsInkBook)
                {
                    Window.DecorView.Invalidate(-1010, -1010, -1010, -1010);
                }
                else
                {
                    // On other devices a pool thread briefly covers the content with the loading
                    // panel and then hides it again. Nothing happens if the panel is already
                    // visible, for example during a load.
                    ThreadPool.QueueUserWorkItem(x =>
                    {
                        if (LoadingPanel.Visibility == ViewStates.Visible)
                        {
                            return;
                        }
                        lock (_loadingPanelLock)
                        {
                            ManualResetEvent ev = new ManualResetEvent(false);
                            RunOnUiThread(() =>
                            {
                                LoadingPanel.Visibility = ViewStates.Visible;
                                ev.Set();
                            });
                            // The sleep runs on the pool thread while _loadingPanelLock is held,
                            // so a second flash queued meanwhile waits until this one has posted
                            // its hide.
                            Thread.Sleep(200);

                            RunOnUiThread(() =>
                            {
                                // The hide takes _progressLayerLock so it does not interleave with
                                // other code holding that lock.
                                lock (_progressLayerLock)
                                {
                                    LoadingPanel.Visibility = ViewStates.Gone;
                                }
                            });
                        }
                    });
                }
            }
        }


        /// <summary>
        /// False when no book is open, the device lacks audiobook support, or the matching audio
        /// version is trashed. Otherwise true if the unlimited state allows audio or a single
        /// audiobook, or if an audio version exists that is not an unlimited one.
        /// </summary>
        private bool CanSwitchToAudio
        {
            get
            {
                if ((_openedEpub == null)
                    || !DeviceHardwareUtils.HasAudiobookSupport)
                {
                    return false;
                }

                var versionInfoRepository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();
                IVersionInfo audioVersionInfo = versionInfoRepository.GetAudioVersionInfoForEbook(_openedEpub);

                if (audioVersionInfo != null && audioVersionInfo.IsTrashed)
                {
                    return false;
                }

                return Config.Instance.GetCurrentUnlimitedState().CanAccessAudio
                    || Config.Instance.GetCurrentUnlimitedState().CanAccessSingleAudiobook
                    || (audioVersionInfo != null && !audioVersionInfo.IsUnlimited);
            }
        }

        /// <summary>
        /// Order matters here. Intent extras, stored state and the restored action log are read
        /// before base.OnCreate. The method returns early, without adding the web view, if the base
        /// class did not initialize or if a restart for orientation is pending.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
	    {
	        AddToActionsLog("base.OnCreate executed");
	        StopAudioPlayback();

	        _dontSyncAfterLoad = Intent.GetBooleanExtra("DontSyncOnOpen", false);

	        var _tempDontSyncValidUntil = Intent.GetLongExtra("DontSyncValidUntil", 0);
	        // The extra is read as ticks for DateTime. A value of 0, or a missing extra, means the
	        // no-sync request never expires.
	        _dontSyncValidUntil = _tempDontSyncValidUntil == 0 ? DateTime.MaxValue : new DateTime(_tempDontSyncValidUntil);
	        
            _handler = new Handler();

	        // A null bundle means a fresh start rather than a restoration. The orientation from an
	        // earlier run is cleared so OnResume's rotation check cannot match it.
	        if (bundle == null)
	        {
	            _lastOnResumeOrientation = null;
            }

            _storedState = LastCustomNonConfigurationInstance as WP7ReaderState;
            AddToActionsLog($"storedState == null ? {_storedState == null}");
            if (_storedState != null)
            {
                _searchState = _storedState.SearchState;
                _restoreSearchBar = _searchState.IsSearchBarVisible;
				_tocItems = _storedState.Toc;
                _positionModified = _storedState.PositionModified;
                _lastPosEncoded = _storedState.LastPosEncoded;
                _wasRemotePositionRetrived = _storedState.WasRemotePositionRetrived;
            }
            else
            {
                _searchState = new WP7SearchState();
            }

            // Restored entries are appended after the lines already logged earlier in this
            // OnCreate.
            if (_storedState != null && _storedState.ActionLog != null && _storedState.ActionLog.Count > 0)
            {
		        lock (_actionLog)
		        {
		            _actionLog.AddRange(_storedState.ActionLog);
		        }
		        AddToActionsLog("ActionLog restored");
		    }
            
            base.OnCreate(bundle);

            if (!initialized)
            {
                AddToActionsLog("initialized == false, return");
                return;
            }

	        WebWrapper.MustInterceptTouchEvents = true;

	        TopBar.SetTopBarBackground();
            ReadSeekBarContainer.SetTopBarBackground();
            SearchBarContainer.SetTopBarBackground();

            LogDebugEpubEvent($"OnCreate, initialized={initialized}, willRestartForOrientation={willRestartForOrientation}");

            if (willRestartForOrientation)
            {
                AddToActionsLog("willRestartForOrientation, return");
                return;
            }
            Webview.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			WebViewContainer.AddView(Webview);
	        
            AddToActionsLog("Webview added to container");

            // Reusing the controller, images, parser and back stack keeps them alive across
            // configuration changes instead of rebuilding them.
            if (_storedState != null)
            {
                _controler = _storedState.Controler;
                _cachedCoverImage = _storedState.TocImage;
                _zoomedImage = _storedState.ZoomedImage;
                
                _commandParser = _storedState.Parser;
                _goBackStack = _storedState.GoBackStack;
            }

            if(_goBackStack == null)
		    {
                _goBackStack = new List<long>(MaxBackStack);
		    }

            GoBackButton.Enabled = _goBackStack.Count > 0;

            AddToActionsLog("backstack initialized");

            // Only the parser can be reused; the JS interface and chrome client are always rebuilt
            // because the web view is new for every instance.
            if (_commandParser == null)
                _commandParser = new AndroidBrowserCommandParser();

            _jsInterface = RalmetraJSInterface.Initialize(Webview, _commandParser);
            _chromeClient = new WP7ChromeClient(_commandParser, _jsInterface);
            Webview.SetWebChromeClient(_chromeClient);
            AddToActionsLog("RootView initialized");

            SetupWebview();
            AddToActionsLog("Webview initialized");
            
	        UpdateMargins();

            bool isNightMode = Config.Instance.ViewerSettings.Mode == ViewerMode.Night;
            NightMode(isNightMode, true);
            AddToActionsLog("NightMode set");

            // A normal open loads the book directly. An external file is imported on first
            // creation. On recreation it is loaded only if the import has already finished; while
            // the import is still running, nothing is started here.
            if (!external)
            {
                LoadEpub();
            }
            else
            {
                if (_storedState == null)
                {
                    ImportFile(Intent.Data.Path, ImportType);
                }
                else
                {
                    if (!_storedState.ImportInProgress)
                    {
	                    LoadEpub();
                    }
                }
            }
            AddToActionsLog("Epub loading started");

            // Only one reader is kept: a previous reader that is still running is finished, and
            // the static reference then points at this instance.
            if (RalmetraApplication.CurrentEpubReader != null && !RalmetraApplication.CurrentEpubReader.IsFinishing)
            {
                RalmetraApplication.CurrentEpubReader.Finish();
            }
            RalmetraApplication.CurrentEpubReader = this;

            AddToActionsLog("CurrentEpubReader set");

            LoadingPanel.SetBackgroundColor(new Color(239, 239, 239));
            // Progress values written to the seek bar use a 0 to 10000 scale.
            if (SeekProgress != null)
            {
                SeekProgress.Max = 10000;
            }

            if (GoBackButton != null)
            {
                GoBackButton.Click += GoBackButton_Click;
            }

            if (SearchButton != null)
            {
                SearchButton.Click += SearchButton_Click;
            }

            if (AddBookmarkButton != null)
            {
                AddBookmarkButton.Click += AddBookmarkButton_Click;
            }

            if (SwitchPresentationModeButton != null)
            {
                SwitchPresentationModeButton.Click += SwitchPresentationModeButton_Click;
            }

            if (SeekProgress != null)
            {
                SeekProgress.Focusable = false;
                SeekProgress.FocusableInTouchMode = false;
            }

            SwitchPresentationModeButton.Visibility = CanSwitchToAudio ? ViewStates.Visible : ViewStates.Gone;

            AddToActionsLog("Buttons initialized");

            // The overlay's touch events feed the text-selection handlers.
            SelectionOverlay.Down += SelectionOverlay_Down;
            SelectionOverlay.Up += SelectionOverlay_Up;
            SelectionOverlay.Move += SelectionOverlay_Move;
            SelectionOverlay.Leave += SelectionOverlay_Leave;

            AddToActionsLog("SelectionOverlay events initialized");

            // On Afterglow and Lynx devices the info bar layout is rearranged by
            // MoveSeekProgressToTop.
            if (DeviceHardwareUtils.IsAfterglow || DeviceHardwareUtils.IsLynx)
            {
                MoveSeekProgressToTop();
            }

            AddToActionsLog("OnCreate finished");
        }

        /// <summary>
        /// If the player is in any state other than stopped, playback is stopped and cleared and
        /// the player view model state is reset before the reader opens.
        /// </summary>
        private void StopAudioPlayback()
        {
            var playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
            if (playbackService.State != Core.AudioPlayer.Services.Player.PlayerState.Stopped)
            {
                playbackService.StopAndClear();
                IoCContainer.Instance.Resolve<IPlayerViewModel>().ClearState();
            }
        }
        
        /// <summary>
        /// The settings result is applied on a pool thread. Any exception is sent as a report
        /// instead of escaping that thread. Other request codes go to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == 13) //ADJUSTSETTINGS_REQUESTCODE
            {
                ThreadPool.QueueUserWorkItem(cb =>
                {
                    try
                    {
                        AdjustSettings(data);
                    }
                    catch (Exception ex)
                    {
                        SendReport(ex);
                    }
                });
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        #endregion

        /// <summary>
        /// Aligns the progress text and the chapter title to the parent's bottom and places the
        /// seek bar container and seek bar above the progress text. In RelativeLayout, AddRule with
        /// 0 removes a rule, and the params are reassigned so the change takes effect.
        /// </summary>
        private void MoveSeekProgressToTop()
        {
            RelativeLayout.LayoutParams lpTime = (RelativeLayout.LayoutParams)BookProgress.LayoutParameters;
            lpTime.AddRule(LayoutRules.AlignParentTop, 0);
            lpTime.AddRule(LayoutRules.AlignParentBottom);
            BookProgress.LayoutParameters = lpTime;

            RelativeLayout.LayoutParams lpText = (RelativeLayout.LayoutParams)ChapterTitle.LayoutParameters;
            lpText.AddRule(LayoutRules.AlignParentTop, 0);
            lpText.AddRule(LayoutRules.AlignParentBottom);

            // Lynx devices also get extra vertical padding.
            if (DeviceHardwareUtils.IsLynx)
            {
                BookProgress.SetPadding(0, 8, 0, 8);
                ChapterTitle.SetPadding(0, 8, 0, 8);
                SeekProgressContainer.SetPadding(0, 0, 0, 4);
            }


            ChapterTitle.LayoutParameters = lpText;

            RelativeLayout.LayoutParams lpContainer = (RelativeLayout.LayoutParams)SeekProgressContainer.LayoutParameters;
            lpContainer.AddRule(LayoutRules.Below, 0);
            lpContainer.AddRule(LayoutRules.Above, Resource.Id.BookProgress);
            SeekProgressContainer.LayoutParameters = lpContainer;

            RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)SeekProgress.LayoutParameters;
            lp.AddRule(LayoutRules.Below, 0);
            lp.AddRule(LayoutRules.Above, Resource.Id.BookProgress);
            SeekProgress.LayoutParameters = lp;
        }

        protected override void ToggleBookMenu(bool hide)
        {
            base.ToggleBookMenu(hide);
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            ToggleSearchView();
        }

	    /// <summary>
	    /// Works as a toggle: if the current page has bookmarks they are deleted, otherwise one is
	    /// added. While the page's bookmark list has not been computed yet (null), the click is
	    /// ignored.
	    /// </summary>
	    private void AddBookmarkButton_Click(object sender, EventArgs e)
	    {
            if (_currentPageBookmarks == null)
            {
                return;
            }
	        if (_currentPageBookmarks.Count > 0)
	        {
	            DeleteBookmark();
	        }
	        else
	        {
	            AddBoomark();
	        }
	    }

	    /// <summary>
	    /// Hands the book over to the audio player at the current chapter's spine index and
	    /// in-chapter position, truncated to short and int, and then closes the reader.
	    /// </summary>
	    private void SwitchPresentationModeButton_Click(object sender, EventArgs e)
        {
            IoCContainer.Instance.Resolve<IPublicationNavigationService>().NavigateToPlayerView(_openedEpub, (short)_currentChapter.OriginalChapter.SpineIndex, (int)_currPositionInChapter);
            Finish();
        }

        private void TocBackButton_Click(object sender, EventArgs e)
        {
            ToggleTocView();
        }

        #region Life cycle

        /// <summary>
        /// Marks the book as being read as an e-book and restarts time measurement. The page timer
        /// is reset only if a page had been shown (MinValue means none), so the paused interval is
        /// not counted as reading time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (_openedEpub != null)
            {
                _openedEpub.PresentationMode = PresentationMode.EBook;
            }

            if (_timeStats != null)
            {
                if (_pageDisplayedTime != DateTime.MinValue)
                {
                    _pageDisplayedTime = DateTime.Now;
                }
                _timeStats.StartMeasuringTime();
            }

            UpdatePositionInfo(true);

            if (_openedEpub == null)
            {
                return;
            }

            // The remote position is requested unless one of two skip rules applies. The first is
            // a rotation: the orientation differs from the previous resume and the pause ended
            // less than 10 seconds ago (e.g. pause at t and resume at t+3 s with a new
            // orientation). The second is a still-valid no-sync request from the intent.
            bool shouldRetrivePosition = true;

            var lastOnResumeOrientation = _lastOnResumeOrientation;
            _lastOnResumeOrientation = Resources.Configuration.Orientation;
            double pauseResumeTimeDiff = _lastOnPauseEvent.HasValue ? (DateTime.Now - _lastOnPauseEvent.Value).TotalSeconds : double.MaxValue;

            Log.Verbose(this, $"OnPause prevOrientation={lastOnResumeOrientation} currOrientation={_lastOnResumeOrientation} pauseResumeTimeDiff={pauseResumeTimeDiff}");

            if (lastOnResumeOrientation.HasValue &&
	            _lastOnResumeOrientation.HasValue &&
	            lastOnResumeOrientation.Value != _lastOnResumeOrientation.Value &&
                _lastOnPauseEvent.HasValue
                && pauseResumeTimeDiff < 10)
            {
                shouldRetrivePosition = false;
            }

	        if (_dontSyncAfterLoad)
	        {
	            // The flag is consumed on the first resume even when its deadline has passed; in
	            // that case the request goes ahead.
	            _dontSyncAfterLoad = false;
	            if (_dontSyncValidUntil > DateTime.Now)
	            {
	                _dontSyncValidUntil = DateTime.MaxValue;
	                shouldRetrivePosition = false;
	            }
	        }

            // When skipping, a remote position that is still pending is offered again through the
            // polling dialog.
            if (!shouldRetrivePosition)
            {
                if (_remotePosition.HasValue)
                {
                    ShowPositionChooseDialogIfPossible();
                }
                return;
            }

	        // Only results whose VersionId equals the opened book's id are handled, and they are
	        // observed on the UI scheduler. OnPause replaces this subscription with
	        // Disposable.Empty.
	        _remotePositionStreamDisposable.Disposable = BookPositionService.RemotePositionStream
	                                                                        .Where(positionResult =>
	                                                                               {
	                                                                                   var versionId =
	                                                                                       _openedEpub?.Id;
	                                                                                   return versionId ==
	                                                                                          positionResult.VersionId;
	                                                                               })
	                                                                        .ObserveOn(ScheduleProvider.UiScheduler)
	                                                                        .Subscribe(OnRemotePositionReceived);
	        // -1 stands in when there is no local position. The interval argument is zero for the
	        // first request and one minute afterwards.
	        BookPositionService.GetRemotePosition(_openedEpub.Id, _openedEpub.LastLocalPosition ?? -1,
            _wasRemotePositionRetrived ? TimeSpan.FromMinutes(1) : TimeSpan.Zero);
            _wasRemotePositionRetrived = true;
        }

        /// <summary>
        /// The remote-position stream is dropped first. With statistics active, the visible word
        /// range is credited with the time spent on the page before stats are stopped, saved and
        /// the position is sent. The rating prompt needs progress of at least 95, fewer than 20
        /// pages left (e.g. 15 left at page 285 of 300), and a dialog that has not been shown yet
        /// and is allowed.
        /// </summary>
        protected override void OnPause()
        {
            _remotePositionStreamDisposable.Disposable = Disposable.Empty;
            base.OnPause();

            if (_timeStats != null)
            {
                if (_pageDisplayedTime != DateTime.MinValue && _visibleRangeValid)
                {
                    Log.Verbose(this, $"OnPause UpdateWordCount first={_visibleRangeFirstIdx} last={_visibleRangeLastIdx}");
                    _timeStats.UpdateWordCount(_visibleRangeFirstIdx, _visibleRangeLastIdx, DateTime.Now.Subtract(_pageDisplayedTime).Ticks);
                }
                
                _timeStats.StopAndSave(_bookReadProgress);
				BookPositionService.SendPosition(_openedEpub.Id, BookPositionRequestOwnerId);
            }

	        const int leftPagesLimit = 20;
	        const int minimumProgressToShowRatingDialog = 95;

	        if ((_openedEpub != null) &&
                _openedEpub.Progress >= minimumProgressToShowRatingDialog &&
                _totalPagesInBook - _currPageNumber < leftPagesLimit &&
                !_openedEpub.RatingDialogShown &&
	            _openedEpub.CanUserRatingDialogBeShown)
            {
                _bookRatingController.NotifyProgressToRateAchieved(_openedEpub.Id);
            }

            // Stamped last; OnResume compares against this time to detect a rotation.
            _lastOnPauseEvent = DateTime.Now;
        }

        /// <summary>
        /// A remote position equal to the local one is ignored. Otherwise any open choose dialog is
        /// hidden, the new position is stored, and polling starts, first checking after three
        /// seconds.
        /// </summary>
        private void OnRemotePositionReceived(RemotePositionResult positionResult)
        {
            if (positionResult.RemotePosition == positionResult.LocalPosition)
            {
                return;
            }

            HidePositionChoose(false);

            _remotePosition = positionResult.RemotePosition;

            ShowPositionChooseDialogIfPossible();
        }

        #endregion

        /// <summary>
        /// Checks every three seconds, with tryNow also checking once immediately. When a remote
        /// position is pending and a dialog may be shown, ShowPositionChoose runs on the UI
        /// scheduler. Each call replaces the previous polling subscription.
        /// </summary>
        private void ShowPositionChooseDialogIfPossible(bool tryNow = false)
        {
            var scheduler = Observable.Interval(TimeSpan.FromSeconds(3))
                .Select(_ => Unit.Default);

            IObservable<Unit> loopObservable;
            if (tryNow)
            {
                loopObservable = Observable.Return(Unit.Default).Concat(scheduler);
            }
            else
            {
                loopObservable = scheduler;
            }

            _showPositionChooseDialogSubscription.Disposable = loopObservable.Where(_ => _remotePosition.HasValue && CanShowPositionChooseDialog())
                                                                             .ObserveOn(ScheduleProvider.UiScheduler)
                                                                             .Subscribe(__ => ShowPositionChoose());
        }

        /// <summary>
        /// Allowed only while no other dialog is shown and the activity is visible.
        /// </summary>
        private bool CanShowPositionChooseDialog()
        {
            var dialogService = DialogService;
            return !dialogService.IsDialogShown && IsVisible;
        }
    }
}
