/*
 * Finds a connected Kindle on Windows and keeps watching for USB changes. Register and WndProc
 * pass window messages to UsbMonitorManager, whose device stream is throttled and starts a
 * detection on the UI thread. FindPath lists the MTP devices and picks those whose id contains the
 * Kindle vendor or VID text. A vendor match becomes a GenericUsbDevice on the drive letter found
 * through WMI, and a VID-only match becomes a WindowsMtpDevice rooted at the device's first
 * directory. A semaphore lets only one detection run at a time.
 */
using System;
using System.Linq;
using System.Management;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.UsbCommon.Exceptions;
using Ralmetra.Kindle.UsbCommon.Extensions;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Ralmetra.Kindle.WinUsb.UsbMonitor;
using MediaDevices;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Kindle.WinUsb
{
    public class WindowsUsbHandler : UsbHandler, IWindowsUsbHandler
    {
        /// <summary>
        /// Lowercased substrings checked against each device id in FindPath; when both appear, the
        /// vendor match decides the device type.
        /// </summary>
        private const string VendorKindle = "ven_kindle";
        private const string VidKindle = "vid_1949";
        /// <summary>
        /// Used as the attempt count for both the MTP root probe and the drive-letter lookup; the
        /// 1000 ms delay applies only to the root probe.
        /// </summary>
        private const int KindleConnectionMaxTriesNumber = 3;
        private const int KindleConnectionDelay = 1000;
        
        /// <summary>
        /// Rx Throttle waits until 500 ms pass with no new notification and then passes on only the
        /// last one, so a burst of plug events starts a single detection.
        /// </summary>
        private static readonly TimeSpan UsbDetectionThrottle = TimeSpan.FromMilliseconds(500);

        private readonly UsbMonitorManager _usbMonitorManager;
        /// <summary>
        /// Lets only one FindPath run at a time; a second caller waits for the running detection to
        /// finish.
        /// </summary>
        private readonly SemaphoreSlim _detectSemaphore = new SemaphoreSlim(1, 1);
        private readonly SerialDisposable _usbChangedSubscription = new SerialDisposable();

        public WindowsUsbHandler(IUIDispatcher dispatcher)
            : base(dispatcher)
        {
            _usbMonitorManager = new UsbMonitorManager();
        }

        /// <summary>
        /// Calling this again replaces the previous subscription, because SerialDisposable disposes
        /// the old one when a new one is assigned.
        /// </summary>
        public override void StartWatch()
        {
            _usbChangedSubscription.Disposable = _usbMonitorManager
                .DeviceDataStream
                .Throttle(UsbDetectionThrottle)
                .Subscribe(ev =>
                {
                    this.LogTrace(
                        $"{nameof(WindowsUsbHandler)} detected usb changes. Action: {ev.Action}, name: {ev.Name}, interface: {ev.DeviceInterface}, class: {ev.ClassGuid}.");
                    // The throttled callback runs off the UI thread, so detection is sent through
                    // the dispatcher.
                    Dispatcher.RunOnUIThread(async _ => await TryDetectKindle(false, false), null);
                });
        }

        public override void StopWatch()
        {
            _usbChangedSubscription.Disposable = Disposable.Empty;
        }

        /// <summary>
        /// Returns the first Kindle-like device that connects successfully; if none does, it
        /// returns None with NotDetected.
        /// </summary>
        protected override async Task<Option<IMountedDevice, KindleDetectStatus>> FindPath(bool useFastDetect)
        {
            await _detectSemaphore.WaitAsync();

            try
            {
                // ToList takes a fixed list of devices before the loop starts awaiting.
                var mediaDevices = MediaDevice.GetDevices().ToList();
                foreach (var device in mediaDevices)
                {
                    string id;
                    bool isVendorKindle, isKindleVid;
                    try
                    {
                        id = device.DeviceId.ToLower();
                        isVendorKindle = id.Contains(VendorKindle);
                        isKindleVid = id.Contains(VidKindle);
                        if (!isVendorKindle && !isKindleVid)
                        {
                            continue;
                        }

                        this.LogTrace("Trying to connect to device with id=" + device.DeviceId + ".");

                        Option<IUsbDevice> kindleOption = isVendorKindle
                            ? await CreateGenericUsbDevice(device)
                            : await CreateMtpDevice(device);

                        if (!kindleOption.HasValue)
                        {
                            this.LogTrace("Unable to successfully connect to device with id=" + device.DeviceId + ".");
                            continue;
                        }

                        this.LogTrace("Connected to device with id=" + device.DeviceId + ".");
                        var kindle = kindleOption.ValueOrFailure();
                        // If CurrentKindle has the same Pid, that mounted object is returned
                        // again; otherwise the new device is wrapped, and a null result becomes
                        // None with NotDetected.
                        return
                            CurrentKindle.Filter(ck => ck.Pid == kindle.Pid)
                                .Match(ck => ck, () => new MountedDevice(kindle))
                                .SomeNotNull(KindleDetectStatus.NotDetected);

                    }
                    catch (Exception ex)
                    {
                        // An exception from one device is reported and the loop goes on to the
                        // next device, so one faulty device does not stop the search.
                        this.LogReport(ex, "FindPath device=" + device.DeviceId + " exception");
                        continue;
                    }
                }

                return NotDetected();
            }
            catch (KindleDetectionException ex)
            {
                this.LogReport(ex, "FindPath exception");
                return NotDetected();
            }
            catch (Exception ex)
            {
                // Other exceptions are wrapped in KindleDetectionException before they are
                // reported.
                this.LogReport(new KindleDetectionException(ex), "FindPath exception");
                return NotDetected();
            }
            finally
            {
                // Releasing in finally means a failed detection never blocks later ones.
                _detectSemaphore.Release();
            }
        }

        private Option<string> GetKindleSerial(MediaDevice device)
        {
            // Takes 16 alphanumeric characters that follow "#" and come before "&" or "#". For
            // example, "x#ABCD1234EFGH5678#y" yields "ABCD1234EFGH5678", keeping its case.
            var regex = new Regex("#(?<serial>[a-zA-Z0-9]{16})[&#]");
            var match = regex.Match(device.DeviceId);
            if (match.Success)
            {
                return match.Groups["serial"].Value.SomeNotNull();
            }

            // When no serial is found this is reported, but the device is still created without a
            // serial.
            this.LogReport(new SerialNotFoundException(), "Cannot extract Kindle serial number from MediaDevice");
            return Option.None<string>();
        }

        private async Task<Option<IUsbDevice>> CreateGenericUsbDevice(MediaDevice device)
        {
            var serial = GetKindleSerial(device);
            // The lookup is passed to RetryAsync with 3 tries and 500, and a backslash is added to
            // the drive name found, so "E:" becomes "E:\".
            return (await UsbCommon.Extensions.OptionExtensions.RetryAsync(() => GetGenericKindleDriveLetter(device.DeviceId, serial), KindleConnectionMaxTriesNumber, 500))
                .Match(
                    driveLetter => ((IUsbDevice) serial.Match(
                        s => new GenericUsbDevice(s, driveLetter + "\\"),
                        () => new GenericUsbDevice(driveLetter + "\\"))).SomeNotNull(),
                    Option.None<IUsbDevice>);
        }

        /// <summary>
        /// Both ids are lowercased before the WMI comparison, so the match ignores case. The first
        /// logical disk of the first matching disk's partitions is returned.
        /// </summary>
        private Option<string> GetGenericKindleDriveLetter(string deviceId, Option<string> serial)
        {
            serial = serial.Map(s => s.ToLower());
            deviceId = deviceId.ToLower();
            
            var diskQuery = new ManagementObjectSearcher("select * from Win32_DiskDrive");

            foreach (ManagementObject disk in diskQuery.Get())
            {
                var pnpDeviceId = AdjustPnPDeviceId(disk["PNPDeviceID"].ToString());
                // Without a serial this test is false, and only the device-id test remains.
                var serialMatch = serial.Map(pnpDeviceId.Contains).ValueOr(false);

                // A disk matches when its normalized PNPDeviceID is a substring of the MTP device
                // id or contains the serial.
                if (deviceId.Contains(pnpDeviceId) | serialMatch)
                {
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject drive in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            this.LogDebug($"Disk: {drive["Name"]}");
                            return drive["Name"].ToString().SomeNotNull();
                        }
                    }
                }
            }

            return Option.None<string>();
        }

        private string AdjustPnPDeviceId(string pnPDeviceId)
        {
            // Turns the PnP id into the device-id form so the two can be compared with Contains;
            // for example "A\B\C" becomes "a#b#c".
            return pnPDeviceId.Replace('\\', '#').ToLower();
        }

        private async Task<Option<IUsbDevice>> CreateMtpDevice(MediaDevice device)
        {
            var serial = GetKindleSerial(device);

            // Connect runs before the try block, so a failure here skips the Disconnect and goes
            // to FindPath's per-device catch.
            device.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
            try
            {
                var rootDirOption = await GetMtpRootDir(device);
                if (!rootDirOption.HasValue)
                {
                    return Option.None<IUsbDevice>();
                }

                return ((IUsbDevice) serial.Match(
                        s => new WindowsMtpDevice(s, rootDirOption.ValueOrFailure(), device),
                        () => new WindowsMtpDevice(rootDirOption.ValueOrFailure(), device))).SomeNotNull();
            }
            finally
            {
                // The probe session is always closed, even on success, because WindowsMtpDevice
                // connects again for each operation.
                device.Disconnect();
            }
        }

        private async Task<Option<string>> GetMtpRootDir(MediaDevice device)
        {
            // Up to 3 attempts, with a 1000 ms wait after every failed one, including the last. A
            // device that lists no directories therefore takes about 3 s before this returns None.
            var kindleConnectionTryNumber = KindleConnectionMaxTriesNumber;
            var hasSuccessfullyConnected = false;
            var rootDir = string.Empty;
            do
            {
                this.LogTrace("Trying to connect to device with id: " + device.DeviceId + ".");
                device.EnumerateDirectories("\\").FirstOrNone().MatchSome(rd =>
                {
                    rootDir = rd;
                    // For example, "Internal Storage" becomes "Internal Storage\". An empty or
                    // whitespace name is kept as it is, and the WindowsMtpDevice constructor then
                    // rejects it.
                    if (!string.IsNullOrWhiteSpace(rootDir) && !rootDir.EndsWith("\\"))
                    {
                        rootDir += "\\";
                    }

                    hasSuccessfullyConnected = true;
                });

                if (hasSuccessfullyConnected)
                {
                    return rootDir.SomeNotNull();
                }

                this.LogWarning(
                    $"Unable to connect to device with id: {device.DeviceId}. Waiting {KindleConnectionDelay}ms to another try.");
                await Task.Delay(KindleConnectionDelay);
                kindleConnectionTryNumber--;
            } while (kindleConnectionTryNumber > 0);

            return Option.None<string>();
        }

        private static Option<IMountedDevice, KindleDetectStatus> NotDetected()
        {
            return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
        }

        private static Option<IMountedDevice, KindleDetectStatus> NoPermissionOrServiceNotAvailable()
        {
            return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NoPermissionOrServiceNotAvailable);
        }

        /// <summary>
        /// Stops watching and unregisters the monitor before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            _usbChangedSubscription.Disposable = Disposable.Empty;
            _usbMonitorManager.Unregister();
            base.Dispose();
        }

        /// <summary>
        /// Passes the window handle to UsbMonitorManager; WndProc forwards that window's messages
        /// to the same manager.
        /// </summary>
        public void Register(IntPtr handle)
        {
            _usbMonitorManager.Register(handle);
        }

        public void WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            _usbMonitorManager.HwndHandler(hwnd, msg, wparam, lparam);
        }
    }
}
