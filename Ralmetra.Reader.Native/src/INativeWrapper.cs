/*
 * Contract for the native platform layer: identity and version strings, device codes, feature and
 * sync capability flags, storage directories, and control of external browser and console
 * processes. Init takes a NativeConfigOverride, and the Android implementation reads state that
 * Init sets, so call it before the other members.
 */
using System;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Http;

namespace Ralmetra.Reader.Native {
    internal enum BrowserLocale
    {
        EN=1,
        PL=2
    };

	public interface INativeWrapper : System.IDisposable
	{
		void Init(NativeConfigOverride cfg);

		string PlatformVersion { get; }
        [Obsolete("not used any more")]
		string MonoVersion { get; }
        [Obsolete("not used any more")]
		string MinimumRequiredPlatform { get; }
        [Obsolete("not used any more")]
		string MinimumRequiredMono { get; }
        [Obsolete("not used any more")]
		bool HasMinimumRequiredPlatform { get; }
        [Obsolete("not used any more")]
		bool HasMinimumRequiredMono { get; }
		string AppVersionString { get; }

		byte[] getDeviceCode();
		/// <summary>
		/// Three device-code shapes; the string form takes an optional device name that defaults to
		/// null.
		/// </summary>
		byte[] GetDeviceCode(string device);
		string DeviceCode(string device = null);
		string GetMac();
		long PlatformID { get; }
		bool IsTablet { get; }

		bool SupportsPageIndex { get; }
		bool SupportsAutoUpdate { get; }
		bool SupportsAutoSync { get; }
		bool SupportsAutoWifiDisconnect { get; }
		bool SupportsCustomizedViewer { get; }
		bool HasExternalBrowser { get; }
		string DatabaseDirectory { get; }
		string FilesDirectory { get; }

		bool SupportsAudio { get; }
		bool SupportsMobi { get; }
		bool SupportsPdf { get; }
		bool SupportsHybridIssues { get; }

		bool SynchronizesBookMeta { get; }
		bool SynchronizesBookRatings { get; }
		bool SynchronizesBookPositions { get; }
		FileFormat SupportedFormats { get; }

		/// <summary>
		/// Both launchers return an int, and killBrowser takes an int pid of the same kind.
		/// </summary>
		int startBrowser(string initialUrl, params string[] additionalArgs);
		int startConsole();
		void killBrowser(int pid);
        void setBrowserLocale(string locale);

		event System.Action BrowserKilled;
		int BrowserID { get; }

		string PlatformName { get; }

	}
}
