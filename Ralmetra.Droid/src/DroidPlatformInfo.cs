/*
 * Provides Android platform facts to shared code. Most values live in static fields that
 * Init(context) fills once under a double-checked lock: a device id kept in settings, the app
 * version, preinstaller flags, the device kind and directory paths. Instance properties only read
 * those fields, so until Init completes they return empty strings or the phone default. The
 * platform version string comes from the preinstaller flags and the Build brand, manufacturer and
 * model. Tablet detection, theme, animation and hyphenation checks query Android resources and
 * services each time they are read, except the tablet flag, which is computed once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Optional;
using Environment = System.Environment;

namespace Ralmetra.Droid
{
    public class DroidPlatformInfo : PlatformInfo
    {
        private const string Tag = "AndroidDeviceInfo";
        /// <summary>
        /// Computed on first access from the application context. IsTablet, HardwareInfo and Init
        /// all share this one value.
        /// </summary>
        private static readonly Lazy<bool> IsTabletLazy = new Lazy<bool>(() => InitTabletFlag(global::Android.App.Application.Context));
        private const string AnimatorDurationScale = "animator_duration_scale";

        /// <summary>
        /// The settings store, under PreferencesName, keeps the device id so it stays the same
        /// across app starts.
        /// </summary>
        private static readonly ISettings Settings = Ralmetra.Settings.Instance;

        private const string PreferencesName = "PlatformInfoProperties";

        private const string DeviceIdKey = "DeviceId";

        public const string TempFilename = ".temp";

        public const string PlatformVersionManta = "Manta Android";
        public const string PlatformVersionAndroid = "Android 2.2+";
        public const string PlatformVersionGoClever = "Goclever Android";
        public const string PlatformVersionOnyx = "Onyx Android";
        public const string PlatformVersionLark = "Lark Android";
        public const string PlatformVersionLenovo = "Lenovo Android";
        public const string PlatformVersionMyPhone = "MyPhone Android";
        public const string PlatformVersionOvermax = "Overmax Android";
        public const string PlatformVersionKiano = "Kiano Android";
        /// <summary>
        /// A diagonal in inches that InitTabletFlag compares against the measured screen size.
        /// </summary>
        public const double TabletThresholdDiagonal = 6.8;

        /// <summary>
        /// Identifies the DRM scheme that ReadDrmKey asks MediaDrm for; it also appears in that
        /// method's failure report.
        /// </summary>
        private static readonly Java.Util.UUID WidevineUuid = new Java.Util.UUID(-1301668207276963122L, -6645017420763422227L);

        private static readonly object InitLock = new object();
        private static bool _isKianoPreinstaller;
        private static bool _isMyPhonePreinstaller;
        private static string _appVersion;
        /// <summary>
        /// These fields keep their empty or phone defaults until Init assigns them.
        /// </summary>
        private static string _legacySynchrobookDbPath = string.Empty;
        private static string _legacyDbPath = string.Empty;
        private static string _filesDir = string.Empty;
        private static DeviceKind _deviceKind = DeviceKind.Phone;
        /// <summary>
        /// Volatile so the unlocked check at the start of Init sees a true value written under the
        /// lock by another thread.
        /// </summary>
        private static volatile bool _isInitialized;
        private const string PreinstallerFileName = ".preinstaller";
        private const string KianoPreinstallerId = "a33ff2604e099ec4ff8e05f8af5572d6";
        private const string MyPhonePreinstallerId = "9d0e6c4393f2c993a7d579dcd14643e9";
        private const string SynchrobookDatabaseDirectory = "db";
        /// <summary>
        /// 2 GiB, which is 2147483648 bytes. ShouldUseHyphenation compares the device's total
        /// memory against it.
        /// </summary>
        private const long MinMemoryRequiredByHyphenation = 2L * 1024 * 1024 * 1024;

        public DroidPlatformInfo()
        {
        }

        public override string AppVersion
        {
            get { return _appVersion; }
        }

        public override bool IsInitialized
        {
            get { return _isInitialized; }
        }

        protected override string PlatformName
        {
            get { return "Android"; }
        }

        /// <summary>
        /// The first match wins. Preinstaller flags take precedence over any Build field. The model
        /// list in this method applies only when both brand and manufacturer equal the expected
        /// name in upper case. Other tests are substring matches on upper-cased values, so case in
        /// the Build strings does not matter. Anything unmatched falls back to the generic Android
        /// string.
        /// </summary>
        private string GetPlatformVersion()
        {
            if (_isKianoPreinstaller)
            {
                return PlatformVersionKiano;
            }

            if (_isMyPhonePreinstaller)
            {
                return PlatformVersionMyPhone;
            }

            if (!string.IsNullOrEmpty(Build.Brand) &&
                Build.Brand.ToUpper() == "KIANO" &&
                !string.IsNullOrEmpty(Build.Manufacturer) &&
                Build.Manufacturer.ToUpper() == "KIANO")
            {
                string[] modelNames =
                {
                    "SLIMTAB7_3GR",
                    "SLIMTAB8_3GR",
                    "SLIMTAB10_3GR"
                };

                var modelName = Build.Model.ToUpper();

                foreach (string name in modelNames)
                {
                    if (modelName.Contains(name))
                    {
                        return PlatformVersionKiano;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Build.Manufacturer) &&
                Build.Manufacturer.ToUpper().Contains("MANTA"))
            {
                return PlatformVersionManta;
            }

            if (!string.IsNullOrEmpty(Build.Manufacturer) &&
                Build.Manufacturer.ToUpper().Contains("LARK"))
            {
                return PlatformVersionLark;
            }

            if (!string.IsNullOrEmpty(Build.Brand) &&
                Build.Brand.ToUpper().Contains("LARK"))
            {
                return PlatformVersionLark;
            }

            // An empty or whitespace result means no model list matched, and control falls through
            // to the generic value.
            if (!string.IsNullOrEmpty(Build.Model))
            {
                string platformName = HandleEmptyModel();

                if (!string.IsNullOrWhiteSpace(platformName))
                {
                    return platformName;
                }
            }

            return PlatformVersionAndroid;
        }

        /// <summary>
        /// Checks the upper-cased model against three lists in turn. The first substring hit
        /// decides the result; string.Empty means none matched.
        /// </summary>
        private string HandleEmptyModel()
        {
            var modelName = Build.Model.ToUpper();

            string[] goCleverModels =
            {
                "ARIES",
                "ORION",
                "TERRA",
                "ELIPSO",
                "LIBRA",
                "INSIGNIA",
                "QUANTUM"
            };

            foreach (string name in goCleverModels)
            {
                if (modelName.Contains(name))
                {
                    return PlatformVersionGoClever;
                }
            }

            string[] onyxModels =
            {
                "MIDIA_3GR7800",
                "MIDIA_XTR7000",
                "MIDIA_SLM7800"
            };

            foreach (string name in onyxModels)
            {
                if (modelName.Contains(name))
                {
                    return PlatformVersionOnyx;
                }
            }

            string[] lenovoModels =
            {
                "YOGA TABLET 2"
            };

            foreach (string name in lenovoModels)
            {
                if (modelName.Contains(name))
                {
                    return PlatformVersionLenovo;
                }
            }

            return string.Empty;
        }

        public override string PlatformVersion
        {
            get { return GetPlatformVersion(); }
        }

        /// <summary>
        /// Looks for the marker file in this order: internal files dir, app external files dir, a
        /// package-named folder on external storage, then a "Ralmetra" folder there. The first
        /// valid copy found outside the internal dir is copied inside, so later starts find it
        /// locally.
        /// </summary>
        private static void CheckPreinstaller(Context context)
        {
            var packageName = context.PackageName;
            var internalPreinstaller = Path.Combine(context.FilesDir.AbsolutePath, PreinstallerFileName);

            if (!File.Exists(internalPreinstaller))
            {
                var externalStorage = context.GetExternalFilesDir(null);
                // When the app's external files dir is null, the path is empty. File.Exists then
                // returns false, so this location counts as invalid and the next one is tried.
                var appExternalPreinstaller = externalStorage == null ? string.Empty : Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, PreinstallerFileName);

                if (!ValidatePreinstallerFile(appExternalPreinstaller, internalPreinstaller))
                {
                    var packagePreinstaller = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, packageName, PreinstallerFileName);

                    if (!ValidatePreinstallerFile(packagePreinstaller, internalPreinstaller))
                    {
                        var ralmetraPreinstaller = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Ralmetra", PreinstallerFileName);

                        ValidatePreinstallerFile(ralmetraPreinstaller, internalPreinstaller);
                    }
                }
            }
            else
            {
                // The internal copy is still read on every run, because reading it is what sets
                // the static preinstaller flags.
                ValidatePreinstallerFile(internalPreinstaller, internalPreinstaller);
            }
        }

        /// <summary>
        /// Returns true only if the file exists and its trimmed, lower-cased text equals one of the
        /// two ids. A copy at another location is first copied to internalPath. If reading or
        /// copying throws, the error is swallowed, the flags are not set and the result is false,
        /// so the caller moves on to the next location.
        /// </summary>
        private static bool ValidatePreinstallerFile(string path, string internalPath)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (var readFileStream = File.OpenText(path))
                    {
                        var text = readFileStream.ReadToEnd().Trim().ToLower();

                        if (text == KianoPreinstallerId || text == MyPhonePreinstallerId)
                        {
                            if (path != internalPath)
                                FileHelper.CopyFileWithStreams(path, internalPath);

                            _isKianoPreinstaller = text == KianoPreinstallerId;
                            _isMyPhonePreinstaller = text == MyPhonePreinstallerId;

                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        protected override string DeviceId
        {
            get { return DeviceIdValue; }
        }

        private static string DeviceIdValue
        {
            // An empty default means no id has been stored yet; Init checks for this before
            // generating one.
            get { return Settings.GetValueOrDefault(DeviceIdKey, string.Empty, PreferencesName); }
            set { Settings.AddOrUpdateValue(DeviceIdKey, value, PreferencesName); }
        }

        public override string LegacySynchrobookDbPath
        {
            get { return _legacySynchrobookDbPath; }
        }

        public override bool IsTablet
        {
            get { return IsTabletLazy.Value; }
        }

        public override string LegacyDbPath
        {
            get { return _legacyDbPath; }
        }

        public override bool IsDroid
        {
            get { return true; }
        }

        public override Option<int> OsVersion
        {
            get { return Option.Some<int>((int)Build.VERSION.SdkInt); }
        }

        public override string OsVersionString
        {
            // The SDK level as digits, the same number OsVersion wraps in an Option.
            get { return ((int)Build.VERSION.SdkInt).ToString(); }
        }

        public override string FilesDir
        {
            get { return _filesDir; }
        }

        /// <summary>
        /// Each read lists the top-level folders of external storage and keeps those named "fonts"
        /// in any case. Errors are swallowed, and the paths gathered so far are returned.
        /// </summary>
        public override IEnumerable<string> UserFontDirs
        {
            get
            {
                List<string> paths = new List<string>();

                try
                {
                    var rootExternalPath = new DirectoryInfo(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                    var externalFontsPath = rootExternalPath.EnumerateDirectories()
                        .Where(di => di.Name.ToLower() == "fonts")
                        .Select(di => di.FullName);
                    paths.AddRange(externalFontsPath);
                }
                catch (System.Exception)
                {
                }

                return paths;
            }
        }

        public override DeviceKind DeviceKind
        {
            get { return _deviceKind; }
        }

        public override string BundleAssetsUrlPrefix
        {
            get { return "file:///android_asset/"; }
        }

        public override OsType Os
        {
            get { return OsType.Droid; }
        }

        public override bool IsSystemAnimationEnabled
        {
            get { return GetIsSystemAnimationEnabled(); }
        }

        public override bool CanChangePagesByVolumeControls
        {
            get { return true; }
        }

        private static System.Lazy<HardwareData> HardwareInfoLazy
        {
            get
            {
                return new System.Lazy<HardwareData>(ProvideHardwareData);
            }
        }


        /// <summary>
        /// DeviceType uses the same shared tablet flag as IsTablet.
        /// </summary>
        private static HardwareData ProvideHardwareData()
        {
            return new HardwareData
            {
                Manufacturer = global::Android.OS.Build.Manufacturer,
                SystemVersion = global::Android.OS.Build.VERSION.SdkInt.ToString(),
                DeviceType = IsTabletLazy.Value ? "tablet" : "phone"
            };
        }


        public override HardwareData HardwareInfo
        {
            get
            {
                return HardwareInfoLazy.Value;
            }
        }

        public override bool IsGooglePlayDistribution
        {
            get { return true; }
        }

        public override bool RequiresBluetoothPermission
        {
            // True on API level 31 (S) and above.
            get { return global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.S; }
        }

        /// <summary>
        /// The first check skips the lock once setup is done. The second check stops a thread that
        /// was waiting on the lock from running setup again. A device id is generated only when
        /// none is stored, so an existing id is kept.
        /// </summary>
        public static void Init(Context context)
        {
            if (_isInitialized)
                return;

            lock (InitLock)
            {
                if (_isInitialized)
                    return;

                if (DeviceIdValue == string.Empty)
                {
                    DeviceIdValue = InitDeviceId();
                }

                _appVersion = InitAppVersion(context);
                CheckPreinstaller(context);
                _deviceKind = IsTabletLazy.Value ? DeviceKind.Tablet : DeviceKind.Phone;

                // This is the directory that GetFileStreamPath resolves ".temp" into, the app's
                // private files directory; it is stored as LegacyDbPath.
                var appCacheDirectory = Path.GetDirectoryName(context.GetFileStreamPath(TempFilename).AbsolutePath);
                var privateSynchrobookDatabaseDirectory = context.GetDir(SynchrobookDatabaseDirectory, global::Android.Content.FileCreationMode.Private).AbsolutePath;
                var externalFileDir = GetExternalFilesDir(context);
                // Stores the parent of the external files dir. For example,
                // ".../Android/data/<package>/files" becomes ".../Android/data/<package>".
                _filesDir = Path.GetDirectoryName(externalFileDir.AbsolutePath);


                _legacyDbPath = appCacheDirectory;
                _legacySynchrobookDbPath = privateSynchrobookDatabaseDirectory;

                // The flag is set only once the paths are filled in, so a thread that skips the
                // lock reads them set; if GetExternalFilesDir throws, the next Init tries again.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Calls up to three times and returns the first non-null result. If all three are null it
        /// throws, which aborts Init before _isInitialized is set.
        /// </summary>
        private static Java.IO.File GetExternalFilesDir(Context context)
        {
            for (int i = 3; i > 0; i--)
            {
                var file = context.GetExternalFilesDir(null);
                if (file != null)
                {
                    return file;
                }
            }

            throw new System.Exception("Path to directory from GetExternalFilesDir is null");
        }

        /// <summary>
        /// Reads the global animator duration scale, using 1 when the setting is absent. A value of
        /// 0 means animations are off. A null application context gives false.
        /// </summary>
        private static bool GetIsSystemAnimationEnabled()
        {
            Option<Context> applicationContext = global::Android.App.Application.Context.SomeNotNull();

            return applicationContext.Map(context =>
                global::Android.Provider.Settings.Global.GetFloat(context.ContentResolver, AnimatorDurationScale, 1f) > 0).ValueOr(false);
        }

        /// <summary>
        /// Returns the package version name, with a space and the postfix appended when
        /// AppConstants supplies one.
        /// </summary>
        private static string InitAppVersion(Context context)
        {
            var packageInfo = context.PackageManager.GetPackageInfo(context.ApplicationContext.PackageName, 0);

            var appVersion = AppConstants.VersionNamePostfix
                .Map(postFix => packageInfo.VersionName + " " + postFix)
                .ValueOr(() => packageInfo.VersionName);
            return appVersion;
        }

        /// <summary>
        /// Builds "Manufacturer:Model:key". The key is the DRM id when CheckId accepts it;
        /// otherwise, or when the DRM read fails, a new GUID is used.
        /// </summary>
        private static string InitDeviceId()
        {
            var deviceId = new[]
            {
                Build.Manufacturer,
                ":",
                Build.Model,
                ":",
                ReadDrmKey().Match(
                    drmKey => CheckId(drmKey)
                        ? drmKey
                        : GenerateId(),
                    GenerateId)
            };

            return string.Concat(deviceId);
        }

        /// <summary>
        /// Rejects null or empty ids, the exact string "unknown" (case-sensitive) and a fixed list
        /// compared without case. It also rejects any id made of one repeated character, such as
        /// "AAAA". A one-character id is rejected too, because the loop never runs and the flag
        /// stays true.
        /// </summary>
        private static bool CheckId(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;

            if (id == "unknown")
                return false;

            if (id.Equals("0123456789", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("0123456789ABCDEF", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("012345678901234", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("androidWM8850MID", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("9774d56d682e549c", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("359732005227611", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("352005048247251", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (id.Equals("358817007692648", StringComparison.InvariantCultureIgnoreCase))
                return false;

            var allCharactersEqual = true;

            for (var i = 1; i < id.Length && allCharactersEqual; i++)
            {
                allCharactersEqual = id[i] == id[i - 1];
            }

            if (allCharactersEqual)
            {
                return false;
            }

            return true;
        }

        private static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The isLarge and isXLarge resource flags decide most cases. Only large but not
        /// extra-large screens are measured, as pixels divided by dpi. For example, 1200x1920 at
        /// 320 dpi is 3.75 by 6 inches, giving a diagonal of about 7.08, so it counts as a tablet.
        /// </summary>
        private static bool InitTabletFlag(Context context)
        {
            var isLarge = context.Resources.GetBoolean(Resource.Boolean.isLarge);
            if (!isLarge)
                return false;

            var isXLarge = context.Resources.GetBoolean(Resource.Boolean.isXLarge);
            if (isXLarge)
                return true;

            var displaySize = 0.0;
            using (var metrics = new DisplayMetrics())
            {
                using (var service = context.GetSystemService(Context.WindowService))
                {
                    var windowManager = service.JavaCast<IWindowManager>();
                    windowManager.DefaultDisplay.GetMetrics(metrics);
                }

                var widthInches = metrics.WidthPixels / (double)metrics.DensityDpi;
                var heightInches = metrics.HeightPixels / (double)metrics.DensityDpi;
                displaySize = System.Math.Sqrt(System.Math.Pow(heightInches, 2) + System.Math.Pow(widthInches, 2));
            }

            // A diagonal of exactly 6.8 counts as a tablet.
            if (displaySize < TabletThresholdDiagonal)
                return false;

            return true;
        }

        /// <summary>
        /// Base64-encodes the raw bytes of the device unique id property. On failure it reports
        /// through the ILogService resolved from the IoC container and returns None.
        /// </summary>
        private static Option<string> ReadDrmKey()
        {
            try
            {
                var drm = new MediaDrm(WidevineUuid);

                var widevineId = drm.GetPropertyByteArray(MediaDrm.PropertyDeviceUniqueId);

                var widevineIdString = System.Convert.ToBase64String(widevineId);

                return Option.Some(widevineIdString);
            }
            catch (System.Exception ex)
            {
                var log = IoCContainer.Instance.Resolve<ILogService>();
                log.Report(Tag, ex,
                    $"unable to create drm key for provider {WidevineUuid}");
            }

            return Option.None<string>();
        }

        /// <summary>
        /// Requires API level 26 (O) or later and at least 2 GiB of total memory. If the activity
        /// manager is missing, the result is false.
        /// </summary>
        public override bool ShouldUseHyphenation()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return false;
            }

            return global::Android.App.Application.Context.GetSystemService(Context.ActivityService).JavaCast<global::Android.App.ActivityManager>()
                .SomeNotNull()
                .Map((manager) =>
                {
                    var memoryInfo = new global::Android.App.ActivityManager.MemoryInfo();
                    manager.GetMemoryInfo(memoryInfo);
                    return memoryInfo.TotalMem >= MinMemoryRequiredByHyphenation;
                })
                .ValueOr(false);
        }

        /// <summary>
        /// Keeps only the night bits of UiMode. NightNo maps to Light and NightYes to Dark; any
        /// other value, or missing resources or configuration, gives None.
        /// </summary>
        public override Option<UITheme> GetRequestedTheme()
        {
            return global::Android.App.Application.Context.Resources
                .SomeNotNull()
                .FlatMap(r => r.Configuration.SomeNotNull())
                .Map(c => c.UiMode & UiMode.NightMask)
                .Match(
                    nightMode => nightMode switch
                    {
                        UiMode.NightNo => Option.Some(UITheme.Light),
                        UiMode.NightYes => Option.Some(UITheme.Dark),
                        _ => Option.None<UITheme>()
                    },
                    Option.None<UITheme>);
        }
    }
}
