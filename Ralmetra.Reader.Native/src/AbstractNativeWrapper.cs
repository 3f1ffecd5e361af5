using System;
using System.Diagnostics;
using System.Text;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// Base of the platform layers: the device code is built from the platform's identifier (Mac)
	/// or, for a code the server knows, from that code; the formats follow the supported content;
	/// the rest are the capabilities a platform has unless it says otherwise.
	/// </summary>
	public abstract class AbstractNativeWrapper : INativeWrapper
	{
		/// <summary>
		/// The identifier of this device, from which its device code is built.
		/// </summary>
		protected abstract string Mac { get; }

		/// <summary>
		/// The device code for another device string (one the server returned).
		/// </summary>
		protected abstract string BuildDeviceCode(string device);

		public abstract void Init(NativeConfigOverride cfg);

		public abstract void Dispose();

		public abstract string PlatformName { get; }

		public abstract string PlatformVersion { get; }

		public abstract string AppVersionString { get; }

		public abstract long PlatformID { get; }

		public abstract int startBrowser(string initialUrl, params string[] additionalArgs);

		public abstract int startConsole();

		public abstract void setBrowserLocale(string locale);

		public virtual string MonoVersion => Environment.Version.ToString();

		public virtual string MinimumRequiredPlatform => PlatformVersion;

		public virtual string MinimumRequiredMono => MonoVersion;

		public virtual bool HasMinimumRequiredPlatform => true;

		public virtual bool HasMinimumRequiredMono => true;

		public byte[] getDeviceCode() => GetDeviceCode(null);

		public byte[] GetDeviceCode(string device) => Encoding.UTF8.GetBytes(DeviceCode(device));

		/// <summary>
		/// This device's code, or the code of the given device string.
		/// </summary>
		public string DeviceCode(string device = null) => device == null ? Mac : BuildDeviceCode(device);

		public string GetMac() => Mac;

		public virtual bool IsTablet => false;

		public virtual bool SupportsPageIndex => false;

		public virtual bool SupportsAutoUpdate => false;

		public virtual bool SupportsAutoSync => true;

		public virtual bool SupportsAutoWifiDisconnect => false;

		public virtual bool SupportsCustomizedViewer => true;

		public virtual bool HasExternalBrowser => false;

		public string DatabaseDirectory { get; protected set; }

		public string FilesDirectory { get; protected set; }

		public virtual bool SupportsAudio => false;

		public virtual bool SupportsMobi => false;

		public virtual bool SupportsPdf => false;

		public virtual bool SupportsHybridIssues => false;

		public virtual bool SynchronizesBookMeta => false;

		public virtual bool SynchronizesBookRatings => false;

		public virtual bool SynchronizesBookPositions => SynchronizesBookMeta;

		/// <summary>
		/// EPUB, and each other format the platform supports.
		/// </summary>
		public virtual FileFormat SupportedFormats =>
			FileFormat.EPUB
			| (SupportsAudio ? FileFormat.AUDIO : 0)
			| (SupportsPdf ? FileFormat.PDF : 0)
			| (SupportsMobi ? FileFormat.MOBI : 0);

		/// <summary>
		/// Ends the browser process (when it runs as one) and tells the listeners.
		/// </summary>
		public virtual void killBrowser(int pid)
		{
			if (pid > 0)
			{
				Process.GetProcessById(pid).Kill();
			}

			BrowserKilled_fire();
		}

		public event Action BrowserKilled;

		public int BrowserID { get; protected set; } = -1;

		protected void BrowserKilled_fire()
		{
			BrowserID = -1;
			BrowserKilled?.Invoke();
		}
	}
}
