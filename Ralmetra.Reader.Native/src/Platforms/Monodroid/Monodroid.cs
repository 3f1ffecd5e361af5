/*
 * Android implementation of both IPlatform and INativeWrapper: the object returns itself as
 * NativeLib and serves the wifi, GUI and browser-verifier objects it creates. Init must run first.
 * It stores the directories, the JNI class and method handles, the application Context and the
 * tablet flag from cfg.AdditionalArgs, runs the certificate setup and hands the Context to
 * DeviceHardwareUtils. Mac lazily builds a device identifier under a lock, either from a chain of
 * Android id sources or through the JNI method, and BuildDeviceCode prefixes device codes with
 * manufacturer and model.
 */
using System;
using System.Diagnostics;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Java.Lang;
using System.IO;
using System.Linq;
using System.Text;

using Ralmetra.Reader.Native;

namespace Ralmetra.Reader.Native.Platforms.Monodroid
{
	public sealed class Monodroid : AbstractNativeWrapper, IPlatform
	{
		public const string PlatformVersionManta = "Manta e-ink";
		public const string PlatformVersionAndroid = "Android 2.2+";
		public const string PlatformVersionGoClever = "Goclever e-ink";
		public const string PlatformVersionOnyx = "Onyx e-ink";
		public const string PlatformVersionIcarus = "Icarus e-ink";
		public const string PlatformVersionRalmetra = "Ralmetra e-ink";

		private string Tag
		{
			get
			{
				return GetType().ToString();
			}
		}

		private const string PreinstallerFileName = ".preinstaller";

		private const string ElvinexPreinstallerId = "a33ff2604e099ec4ff8e05f8af5572d6";
		private const string SelreLioPreinstallerId = "9d0e6c4393f2c993a7d579dcd14643e9";

		private string mac;

		protected override string Mac
		{
			get
			{
				// The lock makes the first computation happen once; later reads return the cached
				// value. From Android O onwards the id comes from InitMac, and on older versions
				// from the JNI static method captured in Init.
				lock (nativeSync)
				{
					if (mac == null)
					{
						if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
						{
							mac = InitMac(appContext);
						}
						else
						{
							IntPtr intPtr = JNIEnv.CallStaticObjectMethod(type, method, new JValue(appContext));
							mac = JNIEnv.GetString(intPtr, JniHandleOwnership.DoNotTransfer);
						}
					}
					return mac;
				}
			}
		}

		public override string PlatformName
		{
			get { return "Android"; }
		}

		public override bool SupportsPageIndex
		{
			get { return false; }
		}

		public override bool SupportsAutoUpdate
		{
			get { return false; }
		}

		public override bool SupportsAudio
		{
			get { return true; }
		}

		/// <summary>
		/// Only Ralmetra, Onyx and Icarus hardware map to a version string; any other device
		/// throws, so callers on unrecognised hardware must not read this.
		/// </summary>
		public override string PlatformVersion
		{
			get
			{
				if (DeviceHardwareUtils.IsRalmetra)
				{
					return PlatformVersionRalmetra;
				}
				else if (DeviceHardwareUtils.IsOnyx)
				{
					return PlatformVersionOnyx;
				}
				else if (DeviceHardwareUtils.IsIcarus)
				{
					return PlatformVersionIcarus;
				}
				throw new System.NotImplementedException();
			}
		}

		public override long PlatformID
		{
			get { return 102; }
		}

		public override string AppVersionString
		{
			get
			{
				// Reads the package VersionName and appends one tag. A package name containing
				// etornister takes priority over the hardware checks; for example, 2.1 on an
				// inkBOOK becomes "2.1 inkBOOK".
				var packInfo = appContext.PackageManager.GetPackageInfo(appContext.ApplicationContext.PackageName, 0);
				var version = packInfo.VersionName;
				if (packInfo.PackageName.Contains("etornister"))
				{
					version += " eTornister";
				}
				else if (DeviceHardwareUtils.IsInkBook)
				{
					version += " inkBOOK";
				}
				else if (DeviceHardwareUtils.IsOnyx)
				{
					version += " Onyx e-ink";
				}
				return version;
			}
		}

		public override bool SupportsPdf
		{
			get { return false; }
		}

		public override int startBrowser(string initialUrl, params string[] additionalArgs)
		{
			throw new System.NotImplementedException();
		}

		public override void setBrowserLocale(string lan)
		{
			throw new System.NotImplementedException();
		}

		public override bool HasExternalBrowser
		{
			get { return false; }
		}

		public override bool HasMinimumRequiredMono
		{
			get { return true; }
		}

		public override bool HasMinimumRequiredPlatform
		{
			get { return true; }
		}

		public override string MinimumRequiredPlatform
		{
			get { return "Monodroid preview 11"; }
		}

		public override bool SynchronizesBookMeta
		{
			get { return true; }
		}

		public override bool SynchronizesBookRatings
		{
			get { return true; }
		}

		/// <summary>
		/// Guards the lazily computed mac field.
		/// </summary>
		readonly object nativeSync = new object();

		private DroidWifi wifi = new DroidWifi();
		private DroidGUI gui = new DroidGUI();

		private IBrowserVerifier ver = new BrowserVerifier();
		private bool isTablet = false;

		public override bool IsTablet
		{
			get
			{
				return isTablet;
			}
		}

		/// <summary>
		/// Overwrites the flag taken from AdditionalArgs[4] in Init.
		/// </summary>
		public void SetTablet(bool flag)
		{
			isTablet = flag;
		}

		IntPtr type;
		IntPtr method;

		private Context appContext;

		public override void Init(NativeConfigOverride cfg)
		{
			// AdditionalArgs is positional: 0 is the JNI class handle, 1 the static method handle,
			// 2 the Context, 3 an int passed to the certificate setup and 4 the tablet flag. A
			// wrong type throws InvalidCastException at the cast.
			DatabaseDirectory = cfg.DbDirectory;
			FilesDirectory = cfg.FilesDirectory;
			type = (IntPtr)cfg.AdditionalArgs[0];
			method = (IntPtr)cfg.AdditionalArgs[1];
			appContext = (Context)cfg.AdditionalArgs[2];
			int version = (int)cfg.AdditionalArgs[3];
			var certifficateManager = new DroidCertificateManager();
			certifficateManager.setupRalmetraSslCertificate(appContext, version);

			isTablet = (bool)cfg.AdditionalArgs[4];
			// DeviceHardwareUtils reads this Context for display metrics, so it must be assigned
			// before any hardware check runs.
			DeviceHardwareUtils.Context = appContext;
		}

		public override void Dispose()
		{
			// Only logs the current stack trace as a warning; nothing is released.
			Ralmetra.Core.Utils.Diag.Log.Warning(this, "platform dispose: {0}", System.Environment.StackTrace);
		}

		public override int startConsole()
		{
			// There is no console process on Android, so -1 is returned as the id.
			return -1;
		}

		private bool isElvinexPreinstaller;
		private bool isSelreLioPreinstaller;

		/// <summary>
		/// Reads the whole file, trims and lower-cases it, and accepts it only if it equals one of
		/// the two known ids. A match found outside app storage is copied to internalPath, and only
		/// then do the two flags record which id matched. Any exception, including a failed copy,
		/// yields false and leaves the flags unchanged.
		/// </summary>
		private bool ValidatePreinstallerFile(string path, string internalPath)
		{
			try
			{
				if (File.Exists(path))
				{
					using (StreamReader sr = File.OpenText(path))
					{
						string s = sr.ReadToEnd().Trim().ToLower();
						if (s == ElvinexPreinstallerId || s == SelreLioPreinstallerId)
						{
							if (path != internalPath)
							{
								File.Copy(path, internalPath);
							}
							isElvinexPreinstaller = s == ElvinexPreinstallerId;
							isSelreLioPreinstaller = s == SelreLioPreinstallerId;
							return true;
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Search order: app external files dir, then &lt;external storage&gt;/&lt;package&gt;,
		/// then &lt;external storage&gt;/Ralmetra; the first valid marker wins. An existing
		/// internal copy skips the search.
		/// </summary>
		private void CheckPreinstaller(Context context)
		{
			string packageName = context.PackageName;
			string InternalPreinstallerFile = Path.Combine(context.FilesDir.AbsolutePath, PreinstallerFileName);
			if (!File.Exists(InternalPreinstallerFile))
			{
				// If GetExternalFilesDir returns null, no real path is built, so validation fails
				// and the search moves on to the next location.
				string preinstallerFile = context.GetExternalFilesDir(null) != null ? Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, PreinstallerFileName) : string.Empty;
				if (!ValidatePreinstallerFile(preinstallerFile, InternalPreinstallerFile))
				{
					preinstallerFile = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, packageName, PreinstallerFileName);
					if (!ValidatePreinstallerFile(preinstallerFile, InternalPreinstallerFile))
					{
						preinstallerFile = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Ralmetra", PreinstallerFileName);
						ValidatePreinstallerFile(preinstallerFile, InternalPreinstallerFile);
					}
				}
			}
			else
			{
				// Validating the internal copy again sets the two preinstaller flags; path equals
				// internalPath here, so nothing is copied.
				ValidatePreinstallerFile(InternalPreinstallerFile, InternalPreinstallerFile);
			}
		}

		public IWifiConnection WifiConnection
		{
			get { return wifi; }
		}

		public IPlatformDependentGUI UserInterface
		{
			get { return gui; }
		}

		/// <summary>
		/// Assigned from outside; ScreenProxy returns null until then.
		/// </summary>
		public DroidScreen AndroidScreen { get; set; }

		public IScreen ScreenProxy
		{
			get { return AndroidScreen; }
		}

		public IBrowserVerifier BrowserVerifier
		{
			get { return ver; }
		}

		public INativeWrapper NativeLib
		{
			// The same instance serves as both the platform and the native library.
			get { return this; }
		}

		public ISplashScreen SplashScreen
		{
			get
			{
				throw new System.NotImplementedException();
			}
		}

		public System.Diagnostics.Process getUpdaterProcess(UpdaterInfo info)
		{
			throw new System.NotImplementedException();
		}

		public KnownPlatforms? CssOverride
		{
			get { throw new System.NotImplementedException(); }
		}

		/// <summary>
		/// Builds "Manufacturer:Model:id" from the first source that CheckId accepts. On Android O
		/// and later the Android id is tried first, then the hardware serial, the telephony device
		/// id, the Android id again, and finally a generated id kept in app files. Exceptions from
		/// each source are swallowed so the next one is tried, and if none passes a
		/// RuntimeException is thrown. Example: manufacturer M, model X and serial ab12 give
		/// "M:X:ab12".
		/// </summary>
		private string InitMac(Context context)
		{
			// Returns the cached value if Mac has already been computed.
			if (!string.IsNullOrEmpty(mac))
				return mac;

			var sb = new StringBuilder(Build.Manufacturer);
			sb.Append(":" + Build.Model + ":");
			string id = null;
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				try
				{
					id = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
				}
				catch (System.Exception)
				{
				}
				if (CheckId(id))
				{
					sb.Append(id);
					return sb.ToString();
				}
			}
			try
			{
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				{
					// GetSerial is used from Android O onwards; older versions read the
					// Build.Serial field.
					id = Build.GetSerial();
				}
				else
				{
					id = Build.Serial;
				}
			}
			catch (System.Exception)
			{
			}
			if (CheckId(id))
			{
				sb.Append(id);
				return sb.ToString();
			}
			try
			{
				id = ((TelephonyManager)context.GetSystemService(Context.TelephonyService)).DeviceId;
			}
			catch (System.Exception)
			{
			}
			if (CheckId(id))
			{
				sb.Append(id);
				return sb.ToString();
			}
			try
			{
				id = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
			}
			catch (System.Exception)
			{
			}
			if (CheckId(id))
			{
				sb.Append(id);
				return sb.ToString();
			}
			id = GenerateId(context);
			if (CheckId(id))
			{
				sb.Append(id);
				return sb.ToString();
			}
			throw new RuntimeException("unable to get device id");
		}

		/// <summary>
		/// Rejects empty ids, the literal unknown (case-sensitive), a fixed list of values compared
		/// case-insensitively, and any id made of one repeated character.
		/// </summary>
		private static bool CheckId(string id)
		{
			if (string.IsNullOrEmpty(id))
				return false;
			if (id == "unknown")
				return false;
			if (id.Equals("0123456789", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("0123456789ABCDEF", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("012345678901234", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("androidWM8850MID", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("9774d56d682e549c", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("359732005227611", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("352005048247251", System.StringComparison.InvariantCultureIgnoreCase))
				return false;
			if (id.Equals("358817007692648", System.StringComparison.InvariantCultureIgnoreCase))
				return false;

			// For length 1 the loop never runs, so a single-character id is rejected too. "aaaa"
			// keeps the flag true and fails, while "aab" flips it to false at i = 2 and passes.
			bool sameLetters = true;
			for (int i = 1; i < id.Length && sameLetters; ++i)
				sameLetters = id[i] == id[i - 1];

			if (sameLetters)
				return false;

			return true;
		}


		private static readonly string _generatedIdKey = "lgm-id";

		/// <summary>
		/// Creates a file named lgm-id in FilesDir holding a new GUID on the first call and reads
		/// it back on later calls, so the id persists across restarts while that file exists. Only
		/// Java exceptions are wrapped in RuntimeException; .NET IO exceptions propagate as they
		/// are.
		/// </summary>
		private static string GenerateId(Context context)
		{
			{
				string cachedId = Path.Combine(context.FilesDir.ToString(), _generatedIdKey);
				try
				{
					// jeżeli nie istnieje zapisujemy
					if (!File.Exists(cachedId))
						return WriteInstallationFile(cachedId);

					return ReadInstallationFile(cachedId);
				}
				catch (Java.Lang.Exception e)
				{
					throw new RuntimeException(e);
				}
			}
		}

		private static string ReadInstallationFile(string path)
		{
			return File.ReadAllText(path);
		}

		private static string WriteInstallationFile(string path)
		{
			string uuid = System.Guid.NewGuid().ToString();
			File.WriteAllText(path, uuid);
			return uuid;
		}

		/// <summary>
		/// Uses the same Manufacturer:Model: prefix as InitMac, followed by the given device
		/// string; a null device leaves just the prefix.
		/// </summary>
		protected override string BuildDeviceCode(string device)
		{
			var sb = new StringBuilder(Build.Manufacturer);
			sb.Append(":" + Build.Model + ":");
			return sb.Append(device).ToString();
		}
	}
}
