/*
 * Runs the launcher splash screen: it gets runtime permissions, settles the user's country,
 * resolves that country's server, runs the init loader and then opens the next activity. Control
 * passes through OnCreate, then CheckPermissions or Initialize, then CheckCountryChange, then
 * TryResolveCountryServer, then StartInitLoader. The loader's result comes back through
 * OnLoadFinished, which posts a message that HandleMessage turns into CheckInitializationStatus. A
 * successful init then runs TryRestoreDevice, which may lead to a logout, and ends in
 * NavigateToMainScreen. The static _countrySettings carries the chosen country, the server name
 * and the fragment-removal choice from the country steps into the InitLoader. Many steps are
 * posted 200 ms later on a Handler, and dialog results arrive as observables, so the flow is a
 * chain of callbacks rather than one call stack.
 */
namespace Ralmetra.Activities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Graphics;
    using global::Android.Hardware;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Support.V4.App;
    using global::Android.Support.V4.Content;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Ralmetra.Api.Auth.Client;
    using Ralmetra.Api.Auth.Model.Models;
    using Ralmetra.Core.Utils.Diag;
    using Ralmetra.Extensions;
    using Ralmetra.Mobile.Common.Sync;
    using Ralmetra.Mobile.Dialogs;
    using Ralmetra.Mobile.IoC;
    using Ralmetra.Mobile.I18n;
    using Ralmetra.Mobile.Localization;
    using Ralmetra.Reader.Db;
    using Ralmetra.Reader.Native;
    using Ralmetra.Reader.Native.Platforms.Monodroid;
    using Monodroid = Ralmetra.Reader.Native.Platforms.Monodroid.Monodroid;
    using LoaderManager = global::Android.Support.V4.App.LoaderManager;
    using Loader = global::Android.Support.V4.Content.Loader;
    using Manifest = global::Android.Manifest;
    using Log = Ralmetra.Core.Utils.Diag.Log;
    using Environment = System.Environment;

    [Activity(Name = "ralmetra.activities.SplashActivity",
    Exported = true,
    MainLauncher = true,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden,
    WindowSoftInputMode = SoftInput.StateHidden)]
    public class SplashActivity : BaseActivity, Handler.ICallback, LoaderManager.ILoaderCallbacks
    {
        /// <summary>
        /// Intent extra keys. NavigateToMainScreen reads INTENT_READER_INIT as a parcelable Intent
        /// to forward, INTENT_AFTER_INIT as an Intent to hand to the tabs screen, and
        /// INTENT_FROM_NOTIFICATION as a boolean.
        /// </summary>
        public const string INTENT_READER_INIT = "reader";
        public const string INTENT_AFTER_INIT = "after_init";
        public const string INTENT_FROM_NOTIFICATION = "from_notification";
        public const string INTENT_FROM_PLAY_NOTIFICATION = "from_play_notification";
        public const string INTENT_PLAY_NOTIFICATION_ACTION = "play_notification_action";

        /// <summary>
        /// Resource ids are reused as the handler message id and the loader id. The permission
        /// request code comes from the shared enum, so results can be told apart from other
        /// requests.
        /// </summary>
        private const int LoaderFinishedMsg = Resource.Id.loaderFinished;
        private const int InitLoaderId = Resource.Id.initLoader;
        private const int PermissionsCheckRequestCode = (int)RequestPermissionCodes.PermissionsCheck;

        /// <summary>
        /// Static, so the country choice and fragment-removal flag outlive this activity instance.
        /// The same object is handed to InitLoader in OnCreateLoader, after ResolveCountryServer
        /// has filled in ServerName and Country.
        /// </summary>
        private static CountrySettings _countrySettings = new CountrySettings();
        /// <summary>
        /// Static, so it stays set for the life of the process. It gates the "don't ask again"
        /// detection in CheckPermissions, because ShouldShowRequestPermissionRationale also returns
        /// false before the first request.
        /// </summary>
        private static bool _permissionsAlreadyRequested = false;
        /// <summary>
        /// Set inside the rationale-dialog callback and read in OnRequestPermissionsResult. It
        /// decides whether a denial opens the system app-details screen or simply asks again.
        /// </summary>
        private static bool _showAppDetailsSettingsAfterPermissionCheck = false;
        /// <summary>
        /// Set by OnSaveInstanceState. CheckInitializationStatus reads it to skip showing error
        /// dialogs once the activity state has been saved.
        /// </summary>
        private bool _afterInstanceStateSaved;

        /// <summary>
        /// Holds the subscription for the country-server resolve pipeline. It is cleared inside
        /// that pipeline once resolution succeeds.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable _countryServerDisposable;

        /// <summary>
        /// Only these two permissions block startup. Coarse location is requested on first run but
        /// is left out here, so a denial of it is ignored in OnRequestPermissionsResult.
        /// </summary>
        private readonly List<string> RequiredPermissions = new List<string>
        {
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadPhoneState
        };

        public SplashActivity()
        {
        }

        public SplashActivity(IntPtr ptr, global::Android.Runtime.JniHandleOwnership own) : base(ptr, own)
        {
        }

        public ProgressBar ProgressBar
        {
            get { return FindViewById<ProgressBar>(Resource.Id.progressBar); }
        }

        ImageView GovLogo
        {
            get { return FindViewById<ImageView>(Resource.Id.imageView_goverment_logo); }
        }

        protected override bool TryLoginWithPlay
        {
            get { return false; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The window feature and fullscreen flag are set before SetContentView, because
            // Android rejects RequestWindowFeature once content has been added.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.SplashView);

            ViewGroup rootView = FindViewById<ViewGroup>(Resource.Id.rootView);
            rootView.FixRepeatsInLayerBackground();
            // Disposes only the managed wrapper for the view; the Android view stays in the
            // layout.
            rootView.Dispose();

            _afterInstanceStateSaved = false;

            // A non-null bundle means the activity is being recreated, so the startup flow is not
            // started a second time.
            if (bundle == null)
            {
                using (var h = new Handler())
                {

                    LogService.LogEvent(Tag, "OnCreate bundle is null, posting delayed action");
                    h.PostDelayed(() =>
                    {
                        int apiLevel = (int)Build.VERSION.SdkInt;
                        LogService.LogEvent(Tag, string.Format("OnCreate delayed action apiLevel={0}", apiLevel));

                        // API 23 brings runtime permissions. Older devices have their permissions
                        // granted at install and go straight to Initialize.
                        if (apiLevel >= 23)
                        {
                            CheckPermissions();
                        }
                        else
                        {
                            Initialize();
                        }
                    }, 200);

                    
                }
            }
             
        }

        protected override void OnResume()
        {
            base.OnResume();
            HockeyLogService.Init(this);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Result from ChooseCountryActivity, started by Initialize when no country could be
            // found.
            if (requestCode == (int) RequestCodes.ChooseCountryRequestCode)
            {
                // The extra falls back to Unknown when it is missing, and so does a result that
                // carries no data.
                Country country = data != null
                    ? (Country) data.GetIntExtra("selected_country", (int) Country.Unknown)
                    : Country.Unknown;

                // Stores the ISO code for the picked country. For example, a result with no data
                // gives Country.Unknown, which is converted the same way and passed on to
                // CheckCountryChange.
                _countrySettings.Country = CountryConvert.ToISOCode(country);

                using (var h = new Handler())
                {
                    h.PostDelayed(() => { CheckCountryChange(_countrySettings.Country); }, 200);
                }
            }
            else if (requestCode == (int) RequestPermissionCodes.GotoDevicePermissionSettings)
            {
                // Coming back from the system app-details screen, the permissions are checked
                // again, since the user may have granted them there.
                CheckPermissions();
            }
            else
                base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {

            // The flag ends true when any permission in RequiredPermissions came back denied.
            // Results for other permissions, such as coarse location, are skipped.
            var hasAllSetGranted = false;

            if (requestCode == PermissionsCheckRequestCode)
            {
                for (var i = 0; i < permissions.Length; i++)
                {
                    var permission = permissions[i];

                    if (RequiredPermissions.Contains(permission))
                    {
                        // Indexes grantResults with the same i as permissions. The two arrays line
                        // up pairwise in the platform callback.
                        hasAllSetGranted |= grantResults[i] == Permission.Denied;
                    }
                }

                if (hasAllSetGranted)
                {
                    // The flag is true when a required permission is denied and rationale is
                    // suppressed ("don't ask again"). In that case asking again would not show a
                    // prompt, so the user is sent to this app's settings page
                    // (package:<PackageName>). The result returns through OnActivityResult with
                    // GotoDevicePermissionSettings.
                    if (_showAppDetailsSettingsAfterPermissionCheck)
                    {
                        var appDetailsSettingsIntent = new Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
                        var uri = global::Android.Net.Uri.FromParts("package", ApplicationContext.PackageName, null);
                        appDetailsSettingsIntent.SetData(uri);

                        StartActivityForResult(appDetailsSettingsIntent,
                            (int) RequestPermissionCodes.GotoDevicePermissionSettings);
                    }
                    else
                    {
                        // Otherwise the rationale dialog and the request run again, so startup
                        // does not continue until both required permissions are granted.
                        CheckPermissions();
                    }
                }
                else
                {
                    // Both required permissions are granted, so startup continues whether or not
                    // location was granted.
                    Initialize();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        private void CheckPermissions()
        {
            // Copied into a local constant so the delayed lambda below uses a plain value.
            const int permissionsCheckRequestCode = PermissionsCheckRequestCode;

            var hasWriteExternalStoragePermission = ContextCompat.CheckSelfPermission(this,
                                                        Manifest.Permission.WriteExternalStorage) ==
                                                    Permission.Granted;

            var hasReadPhoneStatePermission = ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadPhoneState) ==
                                               Permission.Granted;

            var hasAccessCoarseLocationPermission = ContextCompat.CheckSelfPermission(this,
                                                        Manifest.Permission.AccessCoarseLocation) ==
                                                    Permission.Granted;

            // Coarse location is only considered on the first run. On later runs a missing
            // location permission alone does not trigger the dialog.
            if (!hasWriteExternalStoragePermission || !hasReadPhoneStatePermission ||
                (RalmetraApplication.FirstRun && !hasAccessCoarseLocationPermission))
            {
                using (var h = new Handler())
                {
                    h.PostDelayed(() =>
                    {

                        // Each flag tells the rationale dialog which explanation to show. The flag
                        // is set only for a permission that is currently missing.
                        var hasShowRationaleForWriteExternalStorage = false;
                        var hasShowRatioanaleForReadPhoneState = false;
                        var hasShowRationaleForAccessCoarseLocation = false;

                        List<string> permissionList = new List<string>();
                        // permissionList is everything to request. requiredPermissionList is the
                        // subset that blocks startup and is checked for "don't ask again" below.
                        List<string> requiredPermissionList = new List<string>();

                        if (!hasWriteExternalStoragePermission)
                        {
                            hasShowRationaleForWriteExternalStorage = true;
                            permissionList.Add(Manifest.Permission.WriteExternalStorage);
                            requiredPermissionList.Add(Manifest.Permission.WriteExternalStorage);
                        }

                        if (!hasReadPhoneStatePermission)
                        {
                            hasShowRatioanaleForReadPhoneState = true;
                            permissionList.Add(Manifest.Permission.ReadPhoneState);
                            requiredPermissionList.Add(Manifest.Permission.ReadPhoneState);
                        }

                        if (RalmetraApplication.FirstRun && !hasAccessCoarseLocationPermission)
                        {
                            hasShowRationaleForAccessCoarseLocation = true;
                            permissionList.Add(Manifest.Permission.AccessCoarseLocation);
                        }

                        var permissionRationaleDlgObs = DialogService.ShowPermissionsDialog(
                            hasShowRationaleForWriteExternalStorage, hasShowRatioanaleForReadPhoneState,
                            hasShowRationaleForAccessCoarseLocation);

                        // Runs whatever the dialog result is, so closing the rationale always
                        // leads to the system request.
                        permissionRationaleDlgObs.Subscribe(dlgResult =>
                        {
                            // Reset first so a stale value from an earlier round does not send the
                            // user to settings.
                            _showAppDetailsSettingsAfterPermissionCheck = false;

                            if (_permissionsAlreadyRequested)
                            {
                                foreach (var rPermission in requiredPermissionList)
                                {
                                    if (ContextCompat.CheckSelfPermission(this, rPermission) ==
                                        Permission.Denied)
                                    {
                                        // After a previous request, a denied permission with no
                                        // rationale to show means the user chose "don't ask
                                        // again". Any one such permission sets the flag.
                                        _showAppDetailsSettingsAfterPermissionCheck |=
                                            !ActivityCompat.ShouldShowRequestPermissionRationale(this,
                                                rPermission);
                                    }
                                }
                            }

                            ActivityCompat.RequestPermissions(this, permissionList.ToArray(),
                                permissionsCheckRequestCode);
                            
                            // Set after the request so that the next round can use the rationale
                            // check.
                            _permissionsAlreadyRequested = true;

                        });
                    }, 200);
                }
            }
            else
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            // Detected from the device. It may be Unknown, which matters for the branch below.
            Country detectedCountry = CountryLocator.DetectDeviceCountry();

            // The ColumnExists guard avoids reading a country from a Config table that lacks the
            // column. A missing database, missing column or null value all give Unknown.
            Country storedCountry = Config.DatabaseFileExists && Config.Instance.ColumnExists("Config", "country") && Config.Instance.Country != null
                ? CountryConvert.FromISOCode(Config.Instance.Country)
                : Country.Unknown;

            bool isActivated = Config.DatabaseFileExists && Config.Instance.IsActivated;

            LogService.LogEvent(Tag, string.Format("Initialize isActivated={0} storedCountry={1} detectedCountry={2}", isActivated, storedCountry, detectedCountry));

            // An activated install or a stored country goes straight to the loader, with no
            // country resolve. For example, not activated, stored Unknown and detected Unknown
            // opens the country picker. Not activated, stored Unknown and a known detected country
            // goes to CheckCountryChange with that country's ISO code.
            if (isActivated || storedCountry != Country.Unknown)
            {
                StartInitLoader();
            }
            else if (storedCountry == Country.Unknown && detectedCountry == Country.Unknown)
            {
                LogService.LogEvent(Tag, "Initialize starting choose country activity");
                Intent intent = new Intent(this, typeof(ChooseCountryActivity));
                StartActivityForResult(intent, (int)RequestCodes.ChooseCountryRequestCode);
                
            }
            else
            {
                _countrySettings.Country = CountryConvert.ToISOCode(detectedCountry);
                CheckCountryChange(_countrySettings.Country);
            }
        }

        private void CheckCountryChange(string countryIsoCode)
        {
            LogService.LogEvent(Tag, "CheckCountryChange started countryIsoCode=" + countryIsoCode);
            string storedCountry = null;
            bool hasDownloadedFragments = false;

            try
            {
                // Both lookups are guarded by existence checks and the try block. On any failure
                // storedCountry stays null and hasDownloadedFragments stays false, which skips the
                // warning below.
                if (Config.DatabaseFileExists && Config.Instance.ColumnExists("Config", "country"))
                {
                    storedCountry = Config.Instance.Country;
                }

                if (Ralmetra.Reader.Db.DocDb.DatabaseFileExists && Ralmetra.Reader.Db.DocDb.Instance.tableExists("Sample"))
                {
                    hasDownloadedFragments = ShelfManager.HasDownloadedFragments;
                }
            }
            catch (Exception e)
            {
                LogService.LogEvent(Tag, "CheckCountryChange exception: " + e.Message + Environment.NewLine +
                                          e.StackTrace);
            }

            // The warning appears only on a non-first run where the new country differs from the
            // stored one and downloaded fragments exist. A null stored country counts as
            // different.
            if (!RalmetraApplication.FirstRun && storedCountry != countryIsoCode && hasDownloadedFragments)
            {
                DialogService.ShowMessageDialog(StringResources.CountryChangeInitFragmentRemovalWarning,
                    StringResources.Yes, StringResources.No, null).Subscribe(dlgResult =>
                {
                    if (dlgResult != DialogResult.Positive)
                    {
                        // Declining discards the chosen country by replacing the shared settings
                        // with a fresh instance, then starts the loader without resolving a
                        // server.
                        _countrySettings = new CountrySettings();

                        StartInitLoader();
                    }
                    else
                    {
                        // Accepting marks all fragments for removal. InitLoader receives this flag
                        // through _countrySettings.
                        _countrySettings.RemoveAllFragments = true;

                        TryResolveCountryServer();
                    }
                });
            }
            else
            {
                TryResolveCountryServer();
            }
        }

        private void TryResolveCountryServer()
        {
            LogService.LogEvent(Tag, "TryResolveCountryServer started");

            // A new composite is created on each attempt. The field is what the success branch
            // below disposes.
            _countryServerDisposable = new CompositeDisposable();

            _countryServerDisposable.Add(ResolveCountryServer()
                .SelectMany(result =>
                {
                    // A failed resolve swaps in the error dialog's observable. Retry emits true
                    // and any other result emits false, so a retry reaches OnResolveCountryResult
                    // as failed=true.
                    if (result == false)
                        return ShowResolveCountryServerError();

                    // On success the subscription is torn down from inside its own pipeline, and
                    // the loader is started directly. The trailing false would not trigger a retry
                    // in OnResolveCountryResult in any case.
                    if (_countryServerDisposable != null)
                    {
                        _countryServerDisposable.Dispose();
                        _countryServerDisposable = null;
                    }

                    StartInitLoader();

                    return Observable.Return(false);
                })
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(OnResolveCountryResult));
        }

        /// <summary>
        /// failed=true means the user picked Retry in ShowResolveCountryServerError, so the whole
        /// resolve runs again. false ends the pipeline.
        /// </summary>
        private void OnResolveCountryResult(bool failed)
        {
            LogService.LogEvent(Tag, string.Format("OnResolveCountryResult started failed={0}", failed));

            if (failed)
                TryResolveCountryServer();
        }

        private IObservable<bool> ShowResolveCountryServerError()
        {
            LogService.LogEvent(Tag, "ShowResolveCountryServerError started");

            string negative = null;
             negative = StringResources.close;

            // Retry maps to true and restarts resolution. Close finishes every activity in this
            // task and kills the process. Any other dialog result maps to false and leaves startup
            // stopped.
            return DialogService.ShowMessageDialog(StringResources.CountryChangeResolveCommonError, StringResources.Retry,
                negative, null).Select(res =>
                {
                    if (res == DialogResult.Negative)
                    {
                        // finish affinity
                        ActivityCompat.FinishAffinity(this);
                        // kill app process
                        global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
                    }

                    return res == DialogResult.Positive;
                });
        }


        private IObservable<bool> ResolveCountryServer()
        {
            LogService.LogEvent(Tag, "ResolveCountryServer started");

            // Emits one value per subscription. It emits true after storing the server address and
            // the server's ISO code, and false on a null response or any exception.
            return Observable.Create<bool>(async obs =>
            {
                try
                {
                    // The progress dialog covers the network call, and the finally block hides it
                    // on both success and failure.
                    DialogService.ShowProgressDialog(string.Empty, StringResources.please_wait);

                    // Asks the resolver service for the server of the country now held in
                    // _countrySettings.Country, using basic authentication.
                    var resolveResponse =
                        await ((Ralmetra.Api.Auth.Interfaces.IResolverApi)new ResolverClient(ResolverClientUrl).WithBasicAuthentication(ResolverClientUserName,
                            ResolverClientPassword)).ResolveCountry(_countrySettings.Country);

                    if (resolveResponse != null)
                    {
                        _countrySettings.ServerName = resolveResponse.BaseAddress;
                        // The server's ISO code replaces the locally chosen one, so InitLoader
                        // gets the code the server returned.
                        _countrySettings.Country = resolveResponse.CountryIsoCode;

                        obs.OnNext(true);
                    }
                    else
                    {
                        obs.OnNext(false);
                    }
                }
                catch (Exception e)
                {
                    Log.Verbose(this, e.Message + Environment.NewLine + e.StackTrace);
                    obs.OnNext(false);
                }
                finally
                {
                    DialogService.HideProgressDialog();
                }

                return Disposable.Empty;
            });
        }

        private void StartInitLoader()
        {
            LogService.LogEvent(Tag, "StartInitLoader started");

            // LoaderManager.InitLoader reuses a loader that already exists under this id, and
            // OnCreateLoader is not called for it. An existing loader therefore has its progress
            // handler pointed at this activity's _handler first.
            InitLoader loader = SupportLoaderManager.GetLoader(InitLoaderId) as InitLoader;
            if (loader != null)
            {
                loader.ProgressHandler = _handler;
            }

            SupportLoaderManager.InitLoader(InitLoaderId, null, this);
        }

        private void UpdateTabletFlag()
        {
            // Continues only when the isTablet resource is true and the second boolean resource,
            // referenced by raw id, is false.
            if (!Resources.GetBoolean(Resource.Boolean.isTablet) || Resources.GetBoolean(2131558414))
            {
                return;
            }

            // Once a compatibility value has been stored by the branch below, later calls stop
            // here.
            if (RalmetraApplication.Settings.IsTabletCompatibility != null)
            {
                return;
            }

            // Stores the diagonal in inches on the application. The 6.8-inch cut-off decides the
            // tablet flag; a 9.43-inch screen is a tablet and a 4.59-inch one is not.
            var d = this.CalculateDiagonal();
            ((RalmetraApplication)Application).SetDiagonal(d);

            var isTablet = d >= 6.8;

            ((Monodroid)Ralmetra.Reader.Native.Platform.Instance).SetTablet(isTablet);

            // The integrity result is only logged here; nothing changes on failure.
            if (!Config.Instance.CheckCryptographicIntegrity())
            {
                Console.WriteLine("FATAL: cryptographic inconsistency");
            }

            // Only runs when the stored version is at or below this threshold. If integrity holds,
            // nothing changes.
            if (RalmetraApplication.Settings.CurrentVersion <= 2000600)
            {
                Console.WriteLine("check for prev ver fix");
                if (Config.Instance.CheckCryptographicIntegrity())
                {
                    Console.WriteLine("integrity ok");
                    return;
                }

                // Flips the tablet flag to the opposite of what the native library reports and
                // stores it as IsTabletCompatibility, so later calls return at the earlier check.
                var fix = !Ralmetra.Reader.Native.Platform.Instance.NativeLib.IsTablet;

                RalmetraApplication.Settings.IsTabletCompatibility = fix;
                ((Monodroid)Ralmetra.Reader.Native.Platform.Instance).SetTablet(fix);

                Console.WriteLine("integrity failed, set isTablet={0}", fix);

                // A failed integrity check on an install that is not activated is logged as a
                // warning.
                if (!Config.Instance.IsActivated)
                {
                    Log.Warning(this, "FATAL: cannot restore proper key");
                }
            }
        }

        /// <summary>
        /// Returns the screen diagonal in inches, using pixel size divided by DensityDpi. Example:
        /// 800×1280 at 160 dpi gives 5×8 inches, so √(25+64) ≈ 9.43.
        /// </summary>
        private double CalculateDiagonal()
        {
            var disp = WindowManager.DefaultDisplay;
            using (var metr = new global::Android.Graphics.Point())
            {
                var ok = false;
                try
                {
                    // API 17+ reads the full physical size through JNI getRealSize, and API 14–16
                    // uses the getRawHeight/getRawWidth methods. Any exception leaves ok false and
                    // falls back to the metrics size.
                    if ((int)Build.VERSION.SdkInt >= 17)
                    {
                        var pgs = JNIEnv.FindClass("android/view/Display");
                        var h = JNIEnv.GetMethodID(pgs, "getRealSize", "(Landroid/graphics/Point;)V");
                        JNIEnv.CallVoidMethod(disp.Handle, h, new JValue(metr));
                        ok = true;
                    }
                    else if ((int)Build.VERSION.SdkInt >= 14)
                    {
                        var pgs = JNIEnv.FindClass("android/view/Display");
                        var hh = JNIEnv.GetMethodID(pgs, "getRawHeight", "()I");
                        var hw = JNIEnv.GetMethodID(pgs, "getRawWidth", "()I");
                        metr.Y = (int)JNIEnv.CallIntMethod(disp.Handle, hh);
                        metr.X = (int)JNIEnv.CallIntMethod(disp.Handle, hw);
                        ok = true;
                    }
                }
                catch (Exception)
                {
                }

                var dens = 0.0;
                using (var mm = new DisplayMetrics())
                {
                    disp.GetMetrics(mm);

                    if (!ok)
                    {
                        metr.X = mm.WidthPixels;
                        metr.Y = mm.HeightPixels;
                    }

                    // DensityDpi is cast to int and stored as a double, so the divisions below are
                    // floating point. 1080 / 480 gives 2.25, not 2.
                    dens = (int)mm.DensityDpi;
                }


                var wi = metr.X / dens;
                var hi = metr.Y / dens;

                return Math.Sqrt(Math.Pow(wi, 2) + Math.Pow(hi, 2));
            }
        }

        /// <summary>
        /// Empty on purpose, so Back does nothing while the splash flow runs.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Marks that dialogs should no longer be shown from CheckInitializationStatus for this
            // instance.
            _afterInstanceStateSaved = true;
        }

        private void CheckInitializationStatus(InitLoaderResult result)
        {
            LogService.LogEvent(Tag,
                string.Format("CheckInitializationStatus succeed={0} error={1} msg={2}", result.Succeed, result.Error,
                    result.ErrorDialogMsg));

            // Runs before the success check, so the tablet flag is updated even when init failed.
            UpdateTabletFlag();

            if (result.Succeed)
            {
                LogService.LogEvent(Tag, string.Format("Initialize started firstRun={0}", RalmetraApplication.FirstRun));

                TryRestoreDevice();
            }
            else if (!_afterInstanceStateSaved)
            {
                // Each listed error shows a dialog that, when closed, cancels and finishes. Any
                // other error value, or a null one, shows nothing.
                switch (result.Error)
                {
                    case InitError.InvalidDevice:
                        DialogService.ShowMessageDialog(result.ErrorDialogMsg, StringResources.Ok, null,
                                StringResources.ErrorDuringInitialization)
                            .Subscribe(dialogResult =>
                            {
                                SetResult(Result.Canceled);
                                Finish();
                            });
                        break;
                    case InitError.Initialization:
                        // Joins the loader's message and the generic description with a newline.
                        string msg = string.Format("{0}\n{1}", result.ErrorDialogMsg,
                            StringResources.ErrorDuringInitializationDescription);

                        DialogService.ShowMessageDialog(msg, StringResources.Ok, null,
                                StringResources.ErrorDuringInitialization)
                            .Subscribe(dialogResult =>
                            {
                                SetResult(Result.Canceled);
                                Finish();
                            });
                        break;
                    case InitError.SDCard:
                        DialogService.ShowMessageDialog(StringResources.ErrorSDUnavailable, StringResources.Ok, null,
                                StringResources.ErrorDuringInitialization)
                            .Subscribe(dialogResult =>
                            {
                                SetResult(Result.Canceled);
                                Finish();
                            });
                        break;
                    case InitError.Update:
                        DialogService.ShowMessageDialog(StringResources.ErrorUpgrade, StringResources.Ok, null,
                                StringResources.ErrorDuringInitialization)
                            .Subscribe(dialogResult =>
                            {
                                SetResult(Result.Canceled);
                                Finish();
                            });
                        break;
                }
            }
        }



        private void TryRestoreDevice()
        {
            // The restore work runs on the task pool, and its results and errors come back on the
            // UI thread.
            IoCContainer.Instance.Resolve<IDeviceRestoreService>().TryRestoreDevice().SubscribeOn(ScheduleProvider.TaskPool)
                .ObserveOn(ScheduleProvider.UiScheduler).Subscribe(OnRestoreDeviceResult, OnRestoreDeviceUnhandledError);
        }

        /// <summary>
        /// An unexpected error is logged and the app still moves to the main screen.
        /// </summary>
        private void OnRestoreDeviceUnhandledError(Exception e)
        {
            LogService.LogEvent(Tag, "OnRestoreDeviceUnhandledError: user:" + Config.Instance.UserName);
            LogService.BlackBox(e, "");

            DialogService.HideProgressDialog();

            NavigateToMainScreen();
        }

        private void OnRestoreDeviceResult(RestoreDeviceResult res)
        {
            LogService.Debug(Tag, string.Format("OnRestoreDeviceResult res:{0}", res));
            switch (res)
            {
                // Success or no re-encryption needed goes on at once.
                case RestoreDeviceResult.RestoreSuccess:
                case RestoreDeviceResult.NoNeedToReEncrypt:
                    NavigateToMainScreen();
                    break;
                // Shows progress only; no navigation happens here, so only a later value from the
                // stream moves on.
                case RestoreDeviceResult.RequireReEncryption:
                case RestoreDeviceResult.ReEncryptionInProgress:
                    DialogService.ShowProgressDialog(null, StringResources.please_wait);
                    break;
                case RestoreDeviceResult.EncryptionError:
                    DialogService.HideProgressDialog();
                    NavigateToMainScreen();
                    break;
                // No valid code forces a logout. A network error offers Retry or logout.
                case RestoreDeviceResult.NoValidCodeError:
                    DialogService.HideProgressDialog();
                    UserMustBeLoggedOut();
                    break;
                case RestoreDeviceResult.NetworkError:
                    DialogService.HideProgressDialog();
                    AskIfUserWantsToRetry();
                    break;
            }
        }

        private void AskIfUserWantsToRetry()
        {
            DialogService
                .ShowMessageDialog(StringResources.RepairDeviceIdRetryDialog, StringResources.Retry,
                    StringResources.log_out)
                .SubscribeOn(ScheduleProvider.UiScheduler).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(res =>
                {
                    if (res == DialogResult.Positive)
                    {
                        // Retry runs the whole restore again and may loop through this dialog.
                        TryRestoreDevice();
                    }
                    else
                    {
                        PerformLogout();
                    }
                });
        }

        private void UserMustBeLoggedOut()
        {
            DialogService
                .ShowMessageDialog(StringResources.RepairDeviceIdFailedDialog, StringResources.Ok, null, null)
                .SubscribeOn(ScheduleProvider.UiScheduler).ObserveOn(ScheduleProvider.UiScheduler).Subscribe(_ => { PerformLogout(); });
        }

        private void PerformLogout()
        {
            DialogService.ShowProgressDialog(null, StringResources.please_wait);
            // The logout error handler also calls OnLogoutSuccess, so the app reaches the main
            // screen whether or not the logout worked.
            IoCContainer.Instance.Resolve<IAccountService>().LogoutAsync().SubscribeOn(ScheduleProvider.TaskPool)
                .ObserveOn(ScheduleProvider.UiScheduler)
                .Subscribe(_ => { OnLogoutSuccess(); }, e =>
                {
                    LogService.Debug(Tag, string.Format("PerformLogout Error: {0}", e));
                    OnLogoutSuccess();
                });
        }

        private void OnLogoutSuccess()
        {
            LogService.Debug(Tag, "OnLogoutSuccess");
            DialogService.HideProgressDialog();
            NavigateToMainScreen();
        }

        private void NavigateToMainScreen()
        {
            var pkgInfo = PackageManager.GetPackageInfo(PackageName, 0);
            // Stores this install's version code, which UpdateTabletFlag compares against its
            // threshold on later launches.
            RalmetraApplication.Settings.CurrentVersion = pkgInfo.VersionCode;

            var readerInit = Intent.GetParcelableExtra(INTENT_READER_INIT);

            LogService.LogEvent(Tag, string.Format("CheckInitializationStatus INTENT_READER_INIT has object: {0}", readerInit != null));

            Intent readerIntent = readerInit != null ? readerInit.JavaCast<Intent>() : null;
            // A forwarded reader intent is used only if it resolves to an activity in this
            // package. Otherwise it is dropped and the tabs screen opens.
            if (readerIntent != null && !TargetsOwnActivity(readerIntent))
            {
                readerIntent = null;
            }

            if (readerIntent == null)
            {
                // The after-init intent and the notification flag are passed to the tabs screen
                // only when an after-init intent is present.
                Intent nextIntent = new Intent(this, typeof(TabsFragmentActivity));

                var afterIntent = Intent.GetParcelableExtra(INTENT_AFTER_INIT) as Intent;
                var fromNotify = Intent.GetBooleanExtra(INTENT_FROM_NOTIFICATION, false);

                LogService.LogEvent(Tag, string.Format("CheckInitializationStatus INTENT_READER_INIT has intent: {0}", afterIntent != null));
                if (afterIntent != null)
                {
                    nextIntent.PutExtra(INTENT_AFTER_INIT, afterIntent);
                    nextIntent.PutExtra(INTENT_FROM_NOTIFICATION, fromNotify);
                }

                StartActivity(nextIntent);
            }
            else
            {
                StartActivity(readerIntent);
            }

            // Finishes after starting the next screen, so the splash does not stay in the back
            // stack.
            SetResult(Result.Ok);
            Finish();
        }

        /// <summary>
        /// Changes the intent it is given. On a match it pins the resolved component and clears
        /// every URI-grant flag before returning true.
        /// </summary>
        private bool TargetsOwnActivity(Intent intent)
        {
            ComponentName component = intent.ResolveActivity(PackageManager);
            if (component == null || component.PackageName != PackageName)
            {
                return false;
            }

            intent.SetComponent(component);
            // Clears the read, write, persistable and prefix URI grant bits and keeps all other
            // flags.
            intent.SetFlags(intent.Flags & ~(ActivityFlags.GrantReadUriPermission |
                                             ActivityFlags.GrantWriteUriPermission |
                                             ActivityFlags.GrantPersistableUriPermission |
                                             ActivityFlags.GrantPrefixUriPermission));
            return true;
        }

        /// <summary>
        /// Handles progress updates and the loader-finished message on the UI thread, and marks
        /// every message as handled.
        /// </summary>
        public override bool HandleMessage(Message msg)
        {
            if (msg.What == InitLoader.ProgressMessageId)
            {
                if (ProgressBar != null)
                {
                    ProgressBar.Progress = msg.Data.GetInt("progress");
                }
            }
            else if (msg.What == LoaderFinishedMsg)
            {
                int errorVal = msg.Data.GetInt("error");
                InitError? error = null;
                // -1 is the "no error" marker written by OnLoadFinished. Any other value is cast
                // back to InitError, which assumes no member uses -1.
                if (errorVal != -1)
                {
                    error = (InitError) errorVal;
                }

                CheckInitializationStatus(new InitLoaderResult(msg.Data.GetBoolean("succeed"), error,
                    msg.Data.GetString("error_dlg_msg")));
            }

            return true;
        }

        Loader LoaderManager.ILoaderCallbacks.OnCreateLoader(int id, Bundle args)
        {
            if (id == InitLoaderId)
            {
                // Built only when no loader exists yet for this id. It gets the shared country
                // settings and this activity's handler for progress.
                return new InitLoader(this, _countrySettings) {ProgressHandler = _handler};
            }

            return null;
        }

        void LoaderManager.ILoaderCallbacks.OnLoaderReset(Loader loader)
        {
        }


        void LoaderManager.ILoaderCallbacks.OnLoadFinished(Loader loader, Java.Lang.Object data)
        {
            if (loader.Id == InitLoaderId)
            {
                // The result is packed into a Bundle and posted to the handler rather than handled
                // here. HandleMessage unpacks the same keys.
                var result = data as InitLoaderResult;

                var bundle = new Bundle();
                bundle.PutBoolean("succeed", result.Succeed);
                bundle.PutString("error_dlg_msg", result.ErrorDialogMsg);
                // A null error is encoded as -1 so it fits the int field. Example: Error = null
                // stores -1, and HandleMessage turns it back into null.
                bundle.PutInt("error", result.Error.HasValue ? (int) result.Error.Value : -1);
                _handler.SendMessage(new Message {What = LoaderFinishedMsg, Data = bundle});
            }
        }
    }
}
