/*
 * Base class for the app's Android activities. It tracks the lifecycle state, redirects to the
 * splash screen when the main event loop is missing, and filters key presses on touch screens. It
 * also runs the sign-in flows and the device recycle flow through dialogs from the IoC container.
 * A RecycleWrapper outlives configuration changes through the retained non-configuration object.
 * Its handlers are taken off in OnSaveInstanceState and put back in OnCreate or OnResume, where a
 * result that has already arrived is replayed. Sign-in results arrive through a subscription that
 * lives only between OnResume and OnPause, and they end in OnLoginFinished.
 */
using System;
using System.Reactive.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Ralmetra.Activities.Interfaces;
using Ralmetra.AudioServices;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Reader.Sync.UnlimitedMgmt;
using Ralmetra.Reader.Utils;
using Ralmetra.Reader.Utils.Configuration;
using Android.Support.V7.App;
using Ralmetra.Helpers;
using Ralmetra.Android.Eink;
using Ralmetra.Services;
using Ralmetra.Extensions;
using Ralmetra.Utils;
using ResolverClient = Ralmetra.Api.Auth.Client.ResolverClient;
using Ralmetra.Api.Auth.Client;
using System.Threading.Tasks;
using Result = global::Android.App.Result;
using View = global::Android.Views.View;

namespace Ralmetra.Activities
{
    using Log = Ralmetra.Core.Utils.Diag.Log;

    /// <summary>
    /// Implements several app interfaces by returning itself (Context, Activity) or by forwarding
    /// to AppCompatActivity, so other code can drive dialogs, sign-in and content opening through
    /// the current activity.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity, ISettingsProvider, Handler.ICallback, IRalmetraActivity,
        IBaseActivity, IUIMessageBox
    {
        #region Fields

        /// <summary>
        /// Starts as true, so an activity counts as paused until its first OnResume; it is set back
        /// to true in OnCreate and OnPause.
        /// </summary>
        private bool _isPaused = true;
        /// <summary>
        /// Set in OnDestroy so that HideSoftKeyboard does not use a window that is going away.
        /// </summary>
        private bool _isDestroyed;
        protected const int PermissionsRequestId = 1;
        /// <summary>
        /// Static and shared by every activity; each OnCreate overwrites it with the application
        /// context, which the RalmetraApplication property then casts.
        /// </summary>
        private static Context _appContext;
        /// <summary>
        /// Intent extra key under which both StartActivityForResult overrides store the request
        /// code, so the started activity can read it back through RequestCode.
        /// </summary>
        public const string RequestCodeExtra = "__request_code";
        /// <summary>
        /// Written as true into every saved state bundle, so a bundle that holds it marks an
        /// activity being recreated from saved state.
        /// </summary>
        private const string ActivityRecreatedState = "__activity_recreated";

        /// <summary>
        /// Created and registered in each OnResume and unregistered in OnPause, so sync errors are
        /// shown only while the activity is in the foreground.
        /// </summary>
        private SyncReceiver _syncReceiver;
        /// <summary>
        /// Subscription to sign-in results; it is disposed and cleared in OnPause, so
        /// OnLoginFinished runs only while the activity is resumed.
        /// </summary>
        private IDisposable _signInResultSubscription;

        /// <summary>
        /// Created in OnCreate with this activity as its callback, so its messages go to
        /// HandleMessage.
        /// </summary>
        protected Handler _handler;
        /// <summary>
        /// Lazily created focus holder used by ClearFocus to pull focus away from real views.
        /// </summary>
        private View focusDummyView;
        /// <summary>
        /// Stays false when OnCreate leaves early to restart through the splash screen, so
        /// subclasses can check it before touching state that was never set up.
        /// </summary>
        protected bool _initialized = false;

        #endregion

        /// <summary>
        ///     For unlimited recycling
        /// </summary>
        protected RecycleWrapper _recycleWrapper;

        /// <summary>
        /// Handed to the retained object in OnRetainCustomNonConfigurationInstance together with
        /// the recycle wrapper.
        /// </summary>
        protected RequestCodes? _unlimitedRequestCode;

        public BaseActivity()
        {
        }

        public BaseActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// True only between OnResume and OnPause, since it just negates the paused flag.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return !IsPaused;
            }
        }

        public Context Context
        {
            get
            {
                return this;
            }
        }

        public Activity Activity
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Null if no activity has run OnCreate yet or if the application context is of another
        /// type.
        /// </summary>
        public RalmetraApplication RalmetraApplication
        {
            get
            {
                return _appContext as RalmetraApplication;
            }
        }

        protected bool IsPaused
        {
            get
            {
                return _isPaused;
            }
        }

        /// <summary>
        /// Each of the service properties below resolves from the IoC container on every access,
        /// rather than caching the instance in the activity.
        /// </summary>
        protected IScheduleProvider ScheduleProvider
        {
            get
            {
                return IoCContainer.Instance.Resolve<IScheduleProvider>();
            }
        }

        protected IAndroidDialogService DialogService
        {
            get
            {
                return IoCContainer.Instance.Resolve<IAndroidDialogService>();
            }
        }

        protected ICountryLocator CountryLocator
        {
            get
            {
                return IoCContainer.Instance.Resolve<ICountryLocator>();
            }
        }

        protected IBookShelfService ShelfManager
        {
            get
            {
                return IoCContainer.Instance.Resolve<IBookShelfService>();
            }
        }

        protected ICountryLocalize CountryLocalize
        {
            get
            {
                return IoCContainer.Instance.Resolve<ICountryLocalize>();
            }
        }

        protected ILogService LogService
        {
            get
            {
                return IoCContainer.Instance.Resolve<ILogService>();
            }
        }

        protected IActivationService ActivationService
        {
            get
            {
                return IoCContainer.Instance.Resolve<IActivationService>();
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Lifecycle events are written to BlackBox with the concrete type name, so logs show
            // which subclass ran.
            BlackBox.LogEvent("{0} OnCreate", GetType().ToString());

            _isPaused = true;

            _handler = new Handler(this);

            // Refreshes the shared static context that RalmetraApplication reads.
            _appContext = ApplicationContext;

            // to start MainEvent loop if got killed in background, etc.
            if (MainEventLoop.AppEventLoop == null
                && !(this is SplashActivity)
                && !(this is ChooseCountryActivity))
            {
                // After the process has been killed in the background, the event loop is missing.
                // The splash screen is started with the original intent in the "reader" extra, and
                // this activity finishes before any other setup, leaving _initialized false. The
                // splash and country-choice screens are left out of this check because they are
                // what sets the app up.
                Log.Warning(this, "Initialize event loop");
                Intent intent = new Intent(this, typeof(SplashActivity));
                intent.PutExtra("reader", Intent);
                StartActivityForResult(intent, 1);
           
                Finish();
                return;
            }
            _initialized = true;
            
            // Devices whose resources forbid rotation are locked to portrait.
            if (!Resources.GetBoolean(Resource.Boolean.allow_rotation))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }

            // recycle
            var retainObject = LastCustomNonConfigurationInstance as BaseActivityRetainObject;
            // A retained object exists only when the activity is being recreated after a
            // configuration change. It carries the RecycleWrapper from the old instance, so a
            // recycle started before rotation is not lost.
            if (retainObject != null)
            {
                _recycleWrapper = retainObject.RecycleWrapper;

                if (_recycleWrapper != null)
                {
                    // jeśli recycler jeszcze nie skończył przypinamy handlery, jeśli nie wywołujemy handlery
                    if (!_recycleWrapper.IsRunning)
                    {
                        // The recycle already finished while the old instance was going away, so
                        // its stored result is delivered straight to the handlers. For example, a
                        // successful result calls OnDeviceRecycled with its response, which closes
                        // the progress dialog.
                        var res = _recycleWrapper.LastResult;
                        if (res != null)
                        {
                            if (res.Succeed)
                            {
                                OnDeviceRecycled(this, res.Response);
                            }
                            else
                            {
                                OnRecycleError(this, res.Error);
                            }
                        }
                    }
                    else
                    {
                        // The recycle is still running, so handlers are attached to get its result
                        // later. OnResume removes and re-adds them, so this does not lead to
                        // double calls.
                        _recycleWrapper.Error += OnRecycleError;
                        _recycleWrapper.ErrorFromServerHandler += OnRecycleErrorFromServer;
                        _recycleWrapper.Recycled += OnDeviceRecycled;
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            // Set before base.OnDestroy so anything called during teardown already sees the
            // activity as destroyed.
            _isDestroyed = true;
            base.OnDestroy();
            BlackBox.LogEvent("{0} OnDestroy", GetType().ToString());
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            if (_recycleWrapper != null)
            {
                // Handlers are detached so a finishing recycle does not call into an instance that
                // may be destroyed; the next OnCreate or OnResume attaches them again.
                _recycleWrapper.ErrorFromServerHandler -= OnRecycleErrorFromServer;
                _recycleWrapper.Error -= OnRecycleError;
                _recycleWrapper.Recycled -= OnDeviceRecycled;
            }

            outState.PutBoolean(ActivityRecreatedState, true);

            base.OnSaveInstanceState(outState);
        }

        public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
        {
            // Hands the recycle wrapper and the pending request code over to the instance that
            // replaces this one after a configuration change, where OnCreate reads them from
            // LastCustomNonConfigurationInstance.
            return new BaseActivityRetainObject
            {
                RecycleWrapper = _recycleWrapper,
                UnlimitedRequestCode = _unlimitedRequestCode
            };
        }

        protected override void OnPause()
        {
            // Marked paused first, so IsVisible is already false while the rest of the teardown
            // runs.
            _isPaused = true;

            _signInResultSubscription?.Dispose();
            _signInResultSubscription = null;

            try
            {
                // Android throws IllegalArgumentException for a receiver that is not registered,
                // for example when OnResume did not run; that case is ignored.
                UnregisterReceiver(_syncReceiver);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
            }
            base.OnPause();

            BlackBox.LogEvent("{0} OnPause", GetType().ToString());
        }

        protected override void OnResume()
        {
            // Records the resumed activity in the static CurrentActivity so other code can reach
            // the foreground screen.
            CurrentActivity = this;
            base.OnResume();
            // The locale is reapplied on every resume, so settings changed while this activity was
            // in the background take effect.
            IoCContainer.Instance.Resolve<Ralmetra.Mobile.Localization.ILocalize>().SetLocale();

            _isPaused = false;

            _syncReceiver = new SyncReceiver(this);
            var filter = new IntentFilter("sync_error");
            // Sync errors arrive as "sync_error" broadcasts; SyncReceiver turns them into dialogs
            // or toasts.
            RegisterReceiver(_syncReceiver, filter);

            // Any sign-in result that arrives while resumed is turned into LoginFinishedEventArgs
            // and passed to OnLoginFinished.
            _signInResultSubscription = ActivationService.ObserveSignInResult().Subscribe(result => 
            {
                OnLoginFinished(this, new LoginFinishedEventArgs(result.Success, result.Message));
            });

            // A progress dialog may be left over from an earlier screen; it is closed unless a
            // sign-in is still running.
            if(!ActivationService.IsSigningIn)
            {
                HideLoginProgress();
            }

            // OnSaveInstanceState took the recycle's handlers off, and the same instance comes back
            // here without OnCreate: they are put on again, and a result that came meanwhile is
            // handled now.
            if (_recycleWrapper != null)
            {
                // Removing before adding keeps exactly one subscription of each handler. When
                // OnCreate has just attached them for a running recycle, adding again without this
                // would make each result call the handlers twice.
                _recycleWrapper.ErrorFromServerHandler -= OnRecycleErrorFromServer;
                _recycleWrapper.Error -= OnRecycleError;
                _recycleWrapper.Recycled -= OnDeviceRecycled;
                _recycleWrapper.ErrorFromServerHandler += OnRecycleErrorFromServer;
                _recycleWrapper.Error += OnRecycleError;
                _recycleWrapper.Recycled += OnDeviceRecycled;

                var res = _recycleWrapper.LastResult;
                if (res != null)
                {
                    if (res.Succeed)
                    {
                        OnDeviceRecycled(this, res.Response);
                    }
                    else
                    {
                        OnRecycleError(this, res.Error);
                    }
                }
            }

            BlackBox.LogEvent("{0} OnResume", GetType().ToString());

            // On touch screens focus is taken off every input on resume, so no field keeps a
            // highlight or opens the keyboard.
            if (DeviceHardwareUtils.IsTouchScreen)
            {
                ClearFocus();
            }
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            // Auto-login runs after the resume has finished. LoginWithBralelor makes its own
            // further checks, so it returns without doing anything for an activated app or for an
            // activity that has not opted in.
            if (RalmetraApplication.IsBralelorServiceAvailable)
            {
                LoginWithBralelor();
            }
        }

        /// <summary>
        /// On devices that are not touch screens every key passes. On touch screens only Back
        /// passes, plus, while an EditText has focus, Del, ForwardDel and the digits 0 to 9. Any
        /// other key clears the focus and is refused. For example, pressing "A" in an EditText
        /// returns false, and the callers then report the event as handled without passing it on.
        /// </summary>
        protected virtual bool CanProcessKeyPress(Keycode keyCode)
        {
            if (DeviceHardwareUtils.IsTouchScreen)
            {
                if (keyCode == Keycode.Back) return true;

                if (CurrentFocus != null && CurrentFocus is EditText)
                {
                    switch (keyCode)
                    {
                        case Keycode.Back:
                        case Keycode.Del:
                        case Keycode.ForwardDel:
                            return true;
                    }
                    switch (keyCode)
                    {
                        case Keycode.Num0:
                        case Keycode.Num7:
                        case Keycode.Num1:
                        case Keycode.Num4:
                        case Keycode.Num5:
                        case Keycode.Num8:
                        case Keycode.Num9:
                        case Keycode.Num6:
                        case Keycode.Num3:
                        case Keycode.Num2:
                            return true;
                    }
                }
                ClearFocus();
                return false;
            }

            return true;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back is sent to OnBackPressed and consumed here, before the touch-screen key filter
            // runs.
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }

            // A refused key returns true, so it counts as handled and never reaches base
            // processing.
            return !CanProcessKeyPress(e.KeyCode) || base.OnKeyDown(keyCode, e);
        }

        #region userLeaveHint

        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();
            // Uses Tag, the concrete type name, so the log shows which screen the user left.
            BlackBox.LogEvent(Tag + " OnUserLeaveHint");
        }

        #endregion

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return !CanProcessKeyPress(e.KeyCode) || base.OnKeyUp(keyCode, e);
        }

        /// <summary>
        /// Filters keys at dispatch as well, so refused keys never reach views or the later key
        /// callbacks.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            return !CanProcessKeyPress(e.KeyCode) || base.DispatchKeyEvent(e);
        }

        public override void StartActivityForResult(Intent intent, int requestCode)
        {
            // The request code is written into the intent before starting, so the started activity
            // can read it back through RequestCode.
            intent.PutExtra(RequestCodeExtra, requestCode);
            base.StartActivityForResult(intent, requestCode);

            BlackBox.LogEvent("{0} StartActivityForResult requestCode={1}", GetType().ToString(), requestCode);
        }

        /// <summary>
        /// Same tagging as the overload above, without the BlackBox log entry.
        /// </summary>
        public override void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            intent.PutExtra(RequestCodeExtra, requestCode);
            base.StartActivityForResult(intent, requestCode, options);
        }

        /// <summary>
        /// Null when the intent carries no request code. Because -1 serves as the "missing" marker,
        /// a real request code of -1 also reads as null.
        /// </summary>
        protected int? RequestCode
        {
            get
            {
                var requestCode = Intent.GetIntExtra(RequestCodeExtra, -1);
                if (requestCode != -1)
                {
                    return requestCode;
                }
                return null;
            }
        }

        protected string Tag
        {
            get
            {
                return this.GetType().ToString();
            }
        }

        public static IRalmetraActivity CurrentActivity { get; set; }

        public void StartUnlimitedPurchaseActivity(RequestCodes requestCode = RequestCodes.UnlimitedBuyRequest)
        {
            var unlimInfoIntent = new Intent(this, typeof(UnlimitedPurchaseActivity));
            // SingleTop keeps a second copy of the purchase screen from being stacked on top of
            // one already at the top; the request code defaults to UnlimitedBuyRequest.
            unlimInfoIntent.SetFlags(ActivityFlags.SingleTop);
            StartActivityForResult(unlimInfoIntent, (int) requestCode);
        }

        /// <summary>
        /// Checks run in order: the service must be available and the app not yet activated. Unless
        /// force is true, both the activity's TryLoginWithBralelor and the application's
        /// TryAutoLoginWithBralelor must also be set. force skips only those last two checks.
        /// </summary>
        public void LoginWithBralelor(bool force = false)
        {
            if (!RalmetraApplication.IsBralelorServiceAvailable)
            {
                Log.Warning(this, "Bralelor service unavailable");
                return;
            }

            if (Config.Instance.IsActivated)
            {
                Log.Warning(this, "Already activated");
                return;
            }

            if(!force) 
            {
                if (!TryLoginWithBralelor)
                {
                    Log.Warning(this, "Login with Bralelor disabled in current activity");
                    return;
                }

                if (!RalmetraApplication.TryAutoLoginWithBralelor)
                {
                    Log.Warning(this, "Login with Bralelor disabled on application level");
                    return;
                }
            }

            DialogService.ShowPlusAcceptTermsDialog().Subscribe(dialogResult =>
            {
                // The application-level flag is cleared whatever the user answers, so the
                // automatic prompt appears once until something sets the flag again.
                RalmetraApplication.TryAutoLoginWithBralelor = false;
                // The login dialog follows only when the user confirmed and also accepted the
                // terms; it is given the phone number from the first dialog.
                if (dialogResult.DialogResult == DialogResult.Positive && dialogResult.TermsAccepted)
                {
                    DialogService.ShowPlusLoginDialog(dialogResult.PhoneNumber)
                        .Subscribe(loginDialogResult =>
                        {
                            if (loginDialogResult == DialogResult.Positive)
                            {
                                // A user without a Ralmetra account is first shown the account
                                // prompt with request code 8. OnActivityResult syncs again when
                                // that screen returns Ok.
                                if (!Config.Instance.IsLoggedInRalmetra)
                                {
                                    var accountPrompt = new Intent(this, typeof (CreateAccountPromptActivity));
                                    accountPrompt.SetFlags(ActivityFlags.SingleTop);
                                    StartActivityForResult(accountPrompt, 8);
                                }
                                // Starts a sync after a positive login dialog whether or not the
                                // account prompt was opened.
                                SyncService.Sync(this.ApplicationContext, true);
                            }
                        });
                }
            });
        }

        /// <summary>
        /// Hook for subclasses; the base does nothing.
        /// </summary>
        public virtual void OnPlusLoginDialogDismissed(DialogResult result)
        {
            // intentionally left
        }

        #region Login with various services

        /// <summary>
        /// Same guard chain as LoginWithBralelor: availability, then activation, then, unless
        /// forced, the activity and application flags.
        /// </summary>
        public void LoginWithTalvoZo(bool force = false)
        {
            if (!RalmetraApplication.IsTalvoZoServiceAvailable)
            {
                Log.Warning(this, "MyBox service unavailable");
                return;
            }

            if (Config.Instance.IsActivated)
            {
                Log.Warning(this, "Already activated");
                return;
            }

            if (!force)
            {
                if (!TryLoginWithTalvoZo)
                {
                    Log.Warning(this, "Login with T-Mobile disabled in current activity");
                    return;
                }

                if (!RalmetraApplication.TryAutoLoginWithTalvoZo)
                {
                    Log.Warning(this, "Login with T-Mobile disabled on application level");
                    return;
                }
            }

            DialogService.ShowTalvoZoAcceptTermsDialog().Subscribe(dialogResult =>
            {
                // The application flag is cleared whatever the answer, so the automatic prompt is
                // not repeated.
                RalmetraApplication.TryAutoLoginWithTalvoZo = false;
                if (dialogResult.TermsAccepted)
                {
                    var signup = new Intent(this, typeof (TalvoZoLoginActivity));
                    signup.SetFlags(ActivityFlags.SingleTop);
                    // Request code 5 makes OnActivityResult start a sync when the login screen
                    // returns Ok.
                    StartActivityForResult(signup, 5);
                }
            });
        }

        /// <summary>
        /// Uses the same checks as the other sign-in methods, but it opens the login screen
        /// directly with no terms dialog first.
        /// </summary>
        public void LoginWithPlay(bool force = false)
        {
            if (!RalmetraApplication.IsPlayServiceAvailable)
            {
                Log.Warning(this, "Play service unavailable");
                return;
            }

            if (Config.Instance.IsActivated)
            {
                Log.Warning(this, "Already activated");
                return;
            }

            if (!force)
            {
                if (!TryLoginWithPlay)
                {
                    Log.Warning(this, "Login with Play disabled in current activity");
                    return;
                }

                if (!RalmetraApplication.TryAutoLoginWithPlay)
                {
                    Log.Warning(this, "Login with Play disabled on application level");
                    return;
                }
            }

            var signup = new Intent(this, typeof (PlayLoginActivity));
            signup.SetFlags(ActivityFlags.SingleTop);
            // Request code 6 makes OnActivityResult start a sync when the login screen returns Ok.
            StartActivityForResult(signup, 6);
        }

        #endregion

        protected override void OnStart()
        {
            base.OnStart();
            if (DeviceHardwareUtils.IsTouchScreen)
            {
                // remove focus from everything while application starting.
                var content = Window.DecorView.FindViewById(global::Android.Resource.Id.Content);
                if (content != null)
                {
                    // Done in OnStart, before any view can take focus while the screen comes up on
                    // a touch device.
                    content.RemoveFocusableAttributes();
                }
            }
        }

        /// <summary>
        /// A position of -1 is passed on to the opening workflow unchanged.
        /// </summary>
        internal void OpenContent(VersionInfo localItem, long position = -1)
        {
            if (localItem == null)
            {
                return;
            }

            // if previously cancelled..
            if (BookDownloadService.IsProcessingDocWithId(localItem.DocumentId))
            {
                return;
            }

            // Restoring from the trash comes before the format check, so it happens even for items
            // that are then not opened.
            ShelfUtils.TryRestoreFromTrash(this, localItem);

            // Only audio items, or EPUBs whose content has been downloaded, are handed to
            // AndroidContentOpenWF; other formats are left untouched.
            if (localItem.IsAudio || (localItem.IsEpub && localItem.HasDownloadedContent()))
            {
                new AndroidContentOpenWF(this, new ViewerTypeProvider(), this).Open(localItem, position);
            }
        }

        internal void OpenProductPage(long itemId, CatalogueFormatFilter filter = CatalogueFormatFilter.All)
        {
            var productPageActivity = new Intent(this, typeof(ProductPageActivity));
            productPageActivity.SetFlags(ActivityFlags.SingleTop);
            productPageActivity.PutExtra("id", itemId);
            // The format filter travels as its int value under "buy_option_default_filter"; the
            // item id goes under "id".
            productPageActivity.PutExtra("buy_option_default_filter", (int)filter);

            StartActivity(productPageActivity);
        }

        protected bool HasDialogFragment(string tag)
        {
            // True when a fragment with the given tag is currently in the support fragment
            // manager, which lets callers avoid showing the same dialog twice.
            return SupportFragmentManager.FindFragmentByTag(tag) != null;
        }

        #region sogness

        public void HideSoftKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager) GetSystemService(InputMethodService);
            // Does nothing for a null view, a missing input manager or an activity past OnDestroy.
            if (view != null && inputMethodManager != null && !_isDestroyed)
            {
                inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
            }
        }

        protected void ClearFocus()
        {
            try
            {
                // The dummy view is built once and reused. It can take focus in touch mode too,
                // and every next-focus link points at its own id, so directional and forward
                // navigation have nowhere else to move focus from it.
                if (focusDummyView == null)
                {
                    focusDummyView = new View(this);
                    focusDummyView.Focusable = true;
                    focusDummyView.FocusableInTouchMode = true;

                    focusDummyView.NextFocusDownId = focusDummyView.Id;
                    // NextFocusForwardId is set only when the SDK level is at least 10.
                    if ((int) global::Android.OS.Build.VERSION.SdkInt >= 10)
                    {
                        focusDummyView.NextFocusForwardId = focusDummyView.Id;
                    }
                    focusDummyView.NextFocusLeftId = focusDummyView.Id;
                    focusDummyView.NextFocusRightId = focusDummyView.Id;
                    focusDummyView.NextFocusUpId = focusDummyView.Id;
                }

                try
                {
                    focusDummyView.RequestFocus();
                }
                catch (ObjectDisposedException)
                {
                    // The managed peer of the dummy view has been disposed, so the reference is
                    // dropped and ClearFocus runs again to build a new one.
                    focusDummyView = null;
                    ClearFocus();
                }
            }
            catch (Java.Lang.IllegalStateException)
            {
            }
        }

        #endregion

        public virtual void ShowSettings()
        {
            // SingleTop keeps repeated calls from stacking a second settings screen on one already
            // at the top.
            var appSettingIntent = new Intent(this, typeof(SettingsActivity));
            appSettingIntent.SetFlags(ActivityFlags.SingleTop);

            StartActivity(appSettingIntent);
        }

        protected void SetTopBarBackground(ViewGroup viewContainer)
        {
            viewContainer.SetTopBarBackground();
        }

        public void ShowMessage(string m)
        {
            // The returned observable is subscribed with no handler, which only shows the dialog.
            DialogService.ShowMessageDialog(m, StringResources.Ok).Subscribe();
        }
     
        public bool AskDownloadStart(VersionInfo ver)
        {
            throw new NotImplementedException();
        }

        public bool AskDownloadCancel(VersionInfo ver)
        {
            throw new NotImplementedException();
        }

        public bool SelectContentType(VersionInfo ver, out ContentType type)
        {
            throw new NotImplementedException();
        }

        #region Login
        /// <summary>
        /// The three TryLoginWith properties return false here, so automatic sign-in runs only in
        /// subclasses that override them to return true.
        /// </summary>
        protected virtual bool TryLoginWithPlay
        {
            get
            {
                return false;
            }
        }

        protected virtual bool TryLoginWithTalvoZo
        {
            get
            {
                return false;
            }
        }

        protected virtual bool TryLoginWithBralelor
        {
            get
            {
                return false;
            }
        }

        protected const string ResolverClientUrl = "https://www.ebookservice.example/svc/auth/api";

        protected string ResolverClientUserName => Encoding.UTF8.GetString(Convert.FromBase64String(""));
              
        protected string ResolverClientPassword => Encoding.UTF8.GetString(Convert.FromBase64String(""));
        
        /// <summary>
        /// Shows progress and works on a background task. The user is first resolved to a country.
        /// If it differs from the configured one, the app switches country before signing in, after
        /// asking first when downloaded fragments would be removed. The progress dialog is closed
        /// by OnLoginFinished, or here on a refusal, a null response or an exception.
        /// </summary>
        protected void LoginAsync(string userName, string password)
        {
            ShowLoginProgress();
            Task.Factory.StartNew(() => {
                async Task resolveCountry()
                {
                    try
                    {
                        // The resolver call uses basic authentication with the fixed client
                        // credentials and reports Android as the operating system.
                        var response = await ((Api.Auth.Interfaces.IResolverApi)new ResolverClient(ResolverClientUrl)
                            .WithBasicAuthentication(ResolverClientUserName, ResolverClientPassword))
                            .ResolveUser(userName, password, Api.Auth.Model.Enums.MobileOperatingSystem.Android);

                        if(response != null)
                        {
                            // A country change needs a new server configuration before signing in,
                            // because the account belongs to another country's server.
                            if (response.CountryIsoCode != Config.Instance.Country)
                            {
                                if (ShelfManager.HasDownloadedFragments)
                                {
                                    // Downloaded fragments are removed on a country change, so the
                                    // user is asked first. Any answer but Yes stops here and
                                    // closes the progress dialog, and no sign-in is attempted.
                                    DialogService.ShowMessageDialog(StringResources.CountryChangeLoginFragmentRemovalWarning, StringResources.Yes, StringResources.No).Subscribe(dlgResult =>
                                    {
                                        if (dlgResult != DialogResult.Positive)
                                        {
                                            HideLoginProgress();
                                            return;
                                        }

                                        // Fragments are removed before the country changes, and
                                        // the sign-in starts only after both steps.
                                        ShelfManager.RemoveAllFragments();

                                        ChangeCountry(response);
                                        Login(userName, password);
                                    });
                                }
                                else
                                {
                                    ChangeCountry(response);
                                    Login(userName, password);
                                }
                            }
                            else
                            {
                                Login(userName, password);
                            }
                        }
                        else
                        {
                            HideLoginProgress();
                            DialogService.ShowToast(StringResources.login_error_msg, 2000);
                        }
                    }
                    catch(Exception ex)
                    {
                        // Every failure closes the progress dialog. A message containing "403
                        // (Forbidden)" is shown as wrong user name or password, and anything else
                        // as the general login error, each as a toast of 2000.
                        HideLoginProgress();

                        if (ex.Message.Contains("403 (Forbidden)"))
                        {
                            DialogService.ShowToast(StringResources.protocol_Invalid_password_or_user_name, 2000);
                        }
                        else
                        {
                            DialogService.ShowToast(StringResources.login_error_msg, 2000);
                        }
                    }
                }

                // Returning the inner task from StartNew runs the whole async lookup in the
                // background; errors are caught inside it.
                return resolveCountry();
            });
        }

        private void Login(string userName, string password)
        {
            // The credentials are stored so that the Retry button in ShowLoginError can call
            // LoginAsync with them again.
            RalmetraApplication.Settings.LastLoginUserName = userName;
            RalmetraApplication.Settings.LastLoginPassword = password;
            // A second sign-in is not started while one is in progress; the result of the running
            // one still reaches OnLoginFinished.
            if (!ActivationService.InProgress)
            {
                ActivationService.SignInAsync(userName, password);
            }
        }

        private void ChangeCountry(Api.Auth.Model.Models.ResolverResponse response)
        {
            // The server settings are switched to the country's base address first, then the
            // country is stored, and only then are listeners told. Listeners that react to the
            // change therefore already see the new server and country.
            Configurator.SetServerConfig(new ServerSettings(ServerConfigType.RalmetraCountrySpecific, response.BaseAddress));
            Config.Instance.Country = response.CountryIsoCode;

            Country newCountry = CountryConvert.FromISOCode(response.CountryIsoCode);
            CountryLocator.NotifyCountryChange(newCountry);
        }
        
        private void ShowLoginProgress()
        {
            DialogService.ShowProgressDialog(null, StringResources.LoginInProgress);
        }

        private void HideLoginProgress()
        {
            DialogService.HideProgressDialog();
        }

        protected virtual void OnLoginFinished(object sender, LoginFinishedEventArgs e)
        {
            HideLoginProgress();
            if (!e.Succeeded)
            {
                // A failure whose message starts with the text for ERR_CORE_TOO_OLD means the app
                // is too old, so the update dialog is shown instead of the error dialog with
                // Retry.
                if (e.Error.StartsWith(ProtocolException.GetMessageFromErrorCode((int)Core.Comm.Enums.Errors.ERR_CORE_TOO_OLD)))
                {
                    ActivityHelper.ShowAppUpdateRequiredDialog(this);
                }
                else
                {
                    ShowLoginError(e);
                }
            }

            // we force balance updating after login
            if (e.Succeeded)
            {
                // After a successful sign-in, the account balance is refreshed.
                IoCContainer.Instance.Resolve<ISyncManager>().UpdateAccountBalanceAsync();
            }
        }

        /// <summary>
        /// Hook for subclasses; the base does nothing on logout.
        /// </summary>
        public virtual void OnLogout() { }

        private void ShowLoginError(LoginFinishedEventArgs e)
        {
            DialogService.ShowMessageDialog(e.Error, StringResources.Retry, StringResources.Cancel).Subscribe((DialogResult result) =>
            {
                if (result == DialogResult.Positive)
                {
                    // Retry starts the whole flow again with the stored credentials, country check
                    // included.
                    LoginAsync(RalmetraApplication.Settings.LastLoginUserName, RalmetraApplication.Settings.LastLoginPassword);
                }
                else
                {
                    HideLoginProgress();
                }
            });
        }

        #endregion

        #region recycle

        /// <summary>
        /// With no recycles left only an information message is shown: it names the package when no
        /// title is given and the item title otherwise. With some left, a confirmation states the
        /// count, and Ok starts a fresh RecycleWrapper. Its result ends in one of the three
        /// handlers, and each of them closes the progress dialog.
        /// </summary>
        public void RecycleDevice(string title)
        {
            AbstractUnlimitedInfo unlimState = Config.Instance.GetCurrentUnlimitedState();
            if (unlimState.RecyclesLeft == 0)
            {
                string message;
                if (String.IsNullOrEmpty(title))
                    message = String.Format(StringResources.RecyclesLeftMessage, unlimState.PacketName);
                else
                    message = String.Format(StringResources.recycle_on_download_limit, title);
                DialogService.ShowMessageDialog(message, StringResources.Ok).Subscribe();
                return;
            }

            String questionText = null;
            if (String.IsNullOrEmpty(title))
                questionText = String.Format(StringResources.DeviceRecycleQuestion, StringResources.DeviceRecycleEink, unlimState.RecyclesLeft,
                    IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("unl_recycle_", unlimState.RecyclesLeft), unlimState.PacketName);
            else
                questionText = String.Format(StringResources.recycle_on_download_ask, title, unlimState.RecyclesLeft,
                    IoCContainer.Instance.Resolve<ILocalize>().GetInfectionText("unl_recycle_", unlimState.RecyclesLeft));
            DialogService.ShowMessageDialog(questionText, StringResources.Ok, StringResources.Cancel).Subscribe((DialogResult result) =>
            {
                if (result == DialogResult.Positive)
                {
                    DialogService.ShowProgressDialog(null, StringResources.DeviceChangeInProgress);

                    // A new wrapper replaces any earlier one, and its handlers are attached before
                    // Start, so no result can arrive unhandled.
                    _recycleWrapper = new RecycleWrapper();
                    _recycleWrapper.ErrorFromServerHandler += OnRecycleErrorFromServer;
                    _recycleWrapper.Error += OnRecycleError;
                    _recycleWrapper.Recycled += OnDeviceRecycled;
                    _recycleWrapper.Start();
                }
            });
        }

        private void OnRecycleError(object sender, Exception error)
        {
            DialogService.HideProgressDialog();

            string msg = null;
            // A RecycleException carries its own localized text; any other exception is turned
            // into a message by ILocalize.
            var recEx = error as RecycleException;
            if (recEx == null)
            {
                msg = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(error);
            }
            else
            {
                msg = recEx.LocalizedMessage;
            }

            DialogService.ShowMessageDialog(msg, StringResources.Ok).Subscribe();
        }

        private void OnRecycleErrorFromServer(object sender, Exception error)
        {
            DialogService.HideProgressDialog();
            // Server-side recycle failures are shown as a short connection-problem toast rather
            // than a dialog.
            DialogService.ShowToast(StringResources.err_recycle_problem_with_connection_to_server, 2000);
        }

        /// <summary>
        /// Subclasses that override this can act on the response, but they must still close the
        /// progress dialog.
        /// </summary>
        protected virtual void OnDeviceRecycled(object sender, RecycleResponse response)
        {
            DialogService.HideProgressDialog();
        }

        #endregion

        /// <summary>
        /// Callback for _handler; returning false leaves the message to the Handler's own
        /// processing unless a subclass handles it.
        /// </summary>
        public virtual bool HandleMessage(Message msg)
        {
            return false;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            BlackBox.LogEvent("{0} OnActivityResult requestCode={1} resultCode={2}", GetType().ToString(), requestCode, (int)resultCode);
            
            // Request codes 5, 6, 7, 8 and 10 each start a forced sync when the result is Ok, and
            // give nothing to the base class. Every other code goes to base.OnActivityResult.
            switch(requestCode)
            {
                case 6:
                    if (resultCode == Result.Ok)
                    {
                        SyncService.Sync(this.ApplicationContext, true);
                    }
                    break;
                case 7:
                case 10:
                    if (resultCode == Result.Ok)
                    {
                        SyncService.Sync(this.ApplicationContext, true);
                    }
                    break;
                case 5:
                    if (resultCode == Result.Ok)
                    {
                        SyncService.Sync(this.ApplicationContext, true);
                    }
                    break;
                case 8:
                    if (resultCode == Result.Ok)
                    {
                        SyncService.Sync(this.ApplicationContext, true);
                    }
                    break;
                default:
                    base.OnActivityResult(requestCode, resultCode, data);
                    break;
            }
        }

        #region implementation of IRalmetraActivity

        void IRalmetraActivity.RunOnUiThread(Action action)
        {
            // Explicit interface implementation that forwards to the Activity method, so callers
            // of IRalmetraActivity can run work on the UI thread.
            base.RunOnUiThread(action);
        }

        #endregion

        private class SyncReceiver : ActivityBroadcastReceiver<BaseActivity>
        {
            public SyncReceiver(BaseActivity activity) : base(activity)
            {
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The update-required flag wins over any message. Otherwise an empty message shows
                // nothing, and a non-empty one becomes a dialog when "show_dialog" is true and a
                // 2000 toast when it is false.
                if (intent.Action == "sync_error")
                {
                    string errorMessage = intent.GetStringExtra("sync_error_msg");

                    bool showDialog = intent.GetBooleanExtra("show_dialog", false);

                    if (intent.GetBooleanExtra("show_update_required_dialog", false))
                    {
                        // The dialog needs the activity itself, so it goes through TryExecute from
                        // the base receiver class.
                        TryExecute(activity =>
                        {
                            ActivityHelper.ShowAppUpdateRequiredDialog(activity);
                        });
                    }
                    else if (!String.IsNullOrEmpty(errorMessage))
                    {
                        if (showDialog)
                        {
                            DialogService.ShowMessageDialog(errorMessage, StringResources.Ok).Subscribe();
                        }
                        else
                        {
                            DialogService.ShowToast(errorMessage, 2000);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so that it can be returned from
        /// OnRetainCustomNonConfigurationInstance and read back after a configuration change.
        /// </summary>
        public class BaseActivityRetainObject : Java.Lang.Object
        {
            public RecycleWrapper RecycleWrapper { get; set; }

            public RequestCodes? UnlimitedRequestCode { get; set; }
        }

        /// <summary>
        /// Built in OnResume from each sign-in result. On failure Error holds the message, which
        /// OnLoginFinished compares against the too-old error text.
        /// </summary>
        public class LoginFinishedEventArgs : EventArgs
        {
            public bool Succeeded { get; private set; }
            public string Error { get; private set; }

            public LoginFinishedEventArgs(bool succeeded, string error)
            {
                Succeeded = succeeded;
                Error = error;
            }
        }
    }
}
