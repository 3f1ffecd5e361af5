using System;
using System.Threading.Tasks;
using Optional;

namespace Ralmetra.Kindle.UsbCommon
{
  /// <summary>
  /// Detect status of MTP detection
  /// </summary>
  public enum KindleDetectStatus
  {
    /// <summary>
    /// Only Detected denotes success; the other values explain why no device was found.
    /// </summary>
    Detected,
    NotDetected,
    ManualIdNotProvided,
    AnotherDetectionInProgress,
    NoPermissionOrServiceNotAvailable,
    AnotherAppIsReadingUsb
  }

  /// <summary>
  /// EventHandler for watch devices events
  /// </summary>
  public delegate void KindleDetectedEventHandler(object sender, KindleEventArgs e);

  /// <summary>
  /// Raises device lifecycle events and runs detection for both MTP devices and mounted drives.
  /// </summary>
  public interface IUsbHandler : IDisposable
  {
    /// <summary>
    /// Event for on detected device
    /// </summary>
    event KindleDetectedEventHandler OnKindleDetected;

    /// <summary>
    /// Event for on disconnected device
    /// </summary>
    event KindleDetectedEventHandler OnKindleDisconnected;
    
    /// <summary>
    /// Event for on stop attaching (mtp related event) 
    /// </summary>
    event KindleDetectedEventHandler OnKindleStopAttatching;

    /// <summary>
    /// Event for ask about kindle id.
    /// This event should return a kindle id or empty string if user did not entered a new kindle id.
    /// </summary>
    event Func<IMountedDevice, Task<string>> AskForKindleId;

    /// <summary>
    /// Start watching for connection of Kindle device
    /// </summary>
    void StartWatch();

    /// <summary>
    /// Stop watching
    /// </summary>
    void StopWatch();

    /// <summary>
    /// Try detect Kindle device by searching for Kindle over connected mtp devices or mounted removable drives.
    /// </summary>
    /// <param name="cancelSync">Cancel previoutly ran synchronization (if any exists)</param>
    /// <param name="useFastDetect">Detect only one Kindle device (faster)</param>
    /// <returns>Detected device or none</returns>
    Task<Option<KindleDetectResult>> TryDetectKindle(bool cancelSync = false, bool useFastDetect = false);

    /// <summary>
    /// Sets whether detection should raise AskForKindleId when an id is needed.
    /// </summary>
    void SetIsAskForId(bool isAskForId);
  }
}
