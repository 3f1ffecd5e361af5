/*
 * Base for each platform's device description, serving the main app and the Kindle side through
 * one object. Subclasses supply the raw facts: platform name, versions, device id, form factor,
 * file root and theme. This class builds the device identifier strings from them and derives the
 * documents, Kindle documents and temp folders under the file root. It also gives default format
 * support and download behaviour that platforms may override.
 */
using System.IO;
using System.Text;
using Optional;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Kindle.Common.Platform;

namespace Ralmetra.Mobile.Platform
{
    public abstract class PlatformInfo : IPlatformInfo, IKindlePlatformInfo
    {
        private const string DocumentsDirName = "docs";
        private const string KindleDocumentsDirName = "kindle_docs";
        private const string TempDirName = "temp";

        protected abstract string PlatformName { get; }
        public abstract string PlatformVersion { get; }
        protected abstract string DeviceId { get; }
        public abstract bool IsTablet { get; }
        public abstract string AppVersion { get; }
        public abstract bool IsInitialized { get; }
        public abstract bool IsDroid { get; }
        public abstract string OsVersionString { get; }

        public abstract string FilesDir { get; }
        public abstract string LegacyDbPath { get; }
        public abstract string LegacySynchrobookDbPath { get; }

        public abstract DeviceKind DeviceKind { get; }
        public abstract string BundleAssetsUrlPrefix { get; }

        public abstract OsType Os { get; }
        public abstract bool IsSystemAnimationEnabled { get; }
        public abstract bool CanChangePagesByVolumeControls { get; }
        public abstract HardwareData HardwareInfo { get; }
        public abstract bool ShouldUseHyphenation();
        public abstract Option<UITheme> GetRequestedTheme();

        /// <summary>
        /// Joins four fields with "||": platform name, platform version, device id followed by the
        /// activation-code postfix, and TAB or PHONE. Example: name P, version V and id D on a
        /// phone give "P||V||D&lt;postfix&gt;||PHONE".
        /// </summary>
        public string GetDeviceId()
        {
            var sb = new StringBuilder();
            sb.Append(PlatformName);
            sb.Append("||");
            sb.Append(PlatformVersion);
            sb.Append("||");
            sb.Append($"{DeviceId}{AppConstants.DeviceActivationCodePostfix}");
            sb.Append("||");
            sb.Append(IsTablet ? "TAB" : "PHONE");

            return sb.ToString();
        }

        /// <summary>
        /// Same layout as GetDeviceId, but the third field is the bare device id with no postfix.
        /// </summary>
        public string GetDeviceIdWithoutPostfix()
        {
            var sb = new StringBuilder();
            sb.Append(PlatformName);
            sb.Append("||");
            sb.Append(PlatformVersion);
            sb.Append("||");
            sb.Append(DeviceId);
            sb.Append("||");
            sb.Append(IsTablet ? "TAB" : "PHONE");

            return sb.ToString();
        }

        /// <summary>
        /// No vendor id by default; a platform that has one overrides this.
        /// </summary>
        public virtual Option<string> VendorId => Optional.Option.None<string>();

        /// <summary>
        /// By default audio and EPUB are supported, MOBI, PDF and hybrid issues are not, and each
        /// of the four formats is downloaded lazily.
        /// </summary>
        public virtual bool SupportsAudio => true;

        public virtual bool SupportsEpub => true;

        public virtual bool SupportsMobi => false;

        public virtual bool SupportsPdf => false;
    
        public virtual bool SupportsHybridIssues => false;

        public virtual bool LazyAudioDownload => true;

        public virtual bool LazyEpubDownload => true;

        public virtual bool LazyMobiDownload => true;

        public virtual bool LazyPdfDownload => true;
        public virtual bool HideAudiobooks => false;

        /// <summary>
        /// No numeric OS version by default; OsVersionString is abstract and always supplied.
        /// </summary>
        public virtual Option<int> OsVersion => Optional.Option.None<int>();

        /// <summary>
        /// Rebuilt on every read from the absolute form of FilesDir, so a relative FilesDir
        /// resolves against the current directory at the time of the read.
        /// </summary>
        public string DocumentsDir => Path.Combine(Path.GetFullPath(FilesDir), DocumentsDirName);
        public string KindleDocumentsDir => Path.Combine(Path.GetFullPath(FilesDir), KindleDocumentsDirName);

        public string TempDir => Path.Combine(Path.GetFullPath(FilesDir), TempDirName);

        /// <summary>
        /// Returns a new empty list on each read unless overridden.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<string> UserFontDirs => new System.Collections.Generic.List<string>();

        /// <summary>
        /// Returns an empty string unless a platform overrides it; vendorId is not used here.
        /// </summary>
        public virtual string Mac(string vendorId)
        {
            return string.Empty;
        }

        /// <summary>
        /// These have no setter and are not assigned here, so they stay false unless a subclass
        /// overrides them.
        /// </summary>
        public virtual bool IsGooglePlayDistribution { get; }
        public virtual bool RequiresBluetoothPermission { get; }

        public virtual bool IsSupportedEink { get; }

        /// <summary>
        /// Zero inset on every edge by default.
        /// </summary>
        public virtual EdgeInsets GetEdgeInsets() => new EdgeInsets(0, 0, 0, 0);
    }
}
