using System.Collections.Generic;
using Optional;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// What the app knows about the device and platform it runs on: OS, form factor, folders,
    /// supported formats and distribution.
    /// </summary>
    public interface IPlatformInfo
    {
        string PlatformVersion { get; }
        bool IsTablet { get; }
        string AppVersion { get; }
        bool IsInitialized { get; }
        bool IsDroid { get; }
        string OsVersionString { get; }
        string FilesDir { get; }
        string BundleAssetsUrlPrefix { get; }
        OsType Os { get; }
        bool IsSystemAnimationEnabled { get; }
        bool CanChangePagesByVolumeControls { get; }
        bool ShouldUseHyphenation();
        Option<UITheme> GetRequestedTheme();
        string GetDeviceId();
        string GetDeviceIdWithoutPostfix();
        Option<string> VendorId { get; }
        bool SupportsAudio { get; }
        bool SupportsEpub { get; }
        bool SupportsMobi { get; }
        bool SupportsPdf { get; }
        bool SupportsHybridIssues { get; }
        bool LazyAudioDownload { get; }
        bool LazyEpubDownload { get; }
        bool LazyMobiDownload { get; }
        bool LazyPdfDownload { get; }
        bool HideAudiobooks { get; }
        Option<int> OsVersion { get; }
        string DocumentsDir { get; }
        string TempDir { get; }
        string LegacyDbPath { get; }
        string LegacySynchrobookDbPath { get; }
        IEnumerable<string> UserFontDirs { get; }
        string Mac(string vendorId);
        bool IsGooglePlayDistribution { get; }
        bool RequiresBluetoothPermission { get; }
        bool IsSupportedEink { get; }
        Ralmetra.Core.Comm.Push.DeviceKind DeviceKind { get; }
        /// <summary>
        /// The device as the store's offers depend on it (manufacturer, system version, phone or tablet).
        /// </summary>
        Ralmetra.Core.Comm.Http.Unlimited.HardwareData HardwareInfo { get; }
        EdgeInsets GetEdgeInsets();
    }
}
