/*
 * Detects a Kindle attached to a Mac and tracks its arrival and removal. It watches for changes in
 * three ways: an FSEventStream on /Volumes that runs on its own run-loop thread (or a
 * FileSystemWatcher on a configured folder instead), hot-plug events from a UsbContext, and an
 * on-demand search. StartWatch wires up these sources and StopWatch tears them down. Each source
 * reacts by calling TryDetectKindle with a flag that says whether this is a removal. The search in
 * FindPath parses the XML from system_profiler, may ask diskutil for a mount point, and falls back
 * to scanning MTP devices when no mount point is listed. While a search runs, _findingKindleSync
 * stays reset, and the event sources drop their notifications until it ends.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using LibMtpSharpStandardMacOS;
using LibMtpSharpStandardMacOS.Exceptions;
using LibMtpSharpStandardMacOS.Structs;
using LibMtpSharpStandardMacOS.Usb;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Ralmetra.Kindle.UsbCommon;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Kindle.MacUsb
{
    public class MacUsbHandler : UsbHandler
    {
        /// <summary>
        /// Static map, shared by all handlers, from a native stream handle to a handler. Callback
        /// writes the current handler under its stream handle on every invocation, and nothing in
        /// this class removes entries.
        /// </summary>
        private static System.Collections.Generic.IDictionary<IntPtr, MacUsbHandler>
            thisDict = new System.Collections.Generic.Dictionary<IntPtr, MacUsbHandler>();

        /// <summary>
        /// Holds the current subscription to hot-plug state changes. Assigning a new Disposable
        /// disposes the previous one, so StartWatch can replace it and StopWatch can clear it.
        /// </summary>
        private readonly SerialDisposable _usbDeviceStateChangedSubscription = new SerialDisposable();

        /// <summary>
        /// Starts set, which means no search is running. FindPath resets it for the length of a
        /// search. Callback and OnMtpDeviceStateChanged test it with Wait(0), which returns at
        /// once, and ignore their events while it is reset.
        /// </summary>
        private readonly ManualResetEventSlim _findingKindleSync = new ManualResetEventSlim(true);

        /// <summary>
        /// Keeps the delegate handed to FSEventStreamCreate reachable, so the garbage collector
        /// cannot collect it while native code still holds its function pointer. StartWatch assigns
        /// it before StartLoop runs.
        /// </summary>
        private FSEventStreamCallback callback;

        private readonly UsbContext _usbContext = new UsbContext();

        /// <summary>
        /// The thread that runs the CoreFoundation run loop for the FSEventStream. StartLoop sets
        /// it through its out parameter.
        /// </summary>
        private Thread connectRunLoop;

        private readonly SynchronizationContext originalSynchronizationContext;
        private readonly IUIDispatcher _dispatcher;

        /// <summary>
        /// The FSEvents "since now" event ID: the stream reports only changes made after it is
        /// created and replays no history.
        /// </summary>
        private const ulong FSEventStreamEventIdSinceNow = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// A single CFString for the default run-loop mode, created once per process and never
        /// released. Both scheduling and unscheduling use it, so the two calls name the same mode.
        /// </summary>
        private static IntPtr kCFRunLoopDefaultMode = CFStringCreateWithCString(IntPtr.Zero, "kCFRunLoopDefaultMode", 0);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, [MarshalAs(UnmanagedType.LPStr)] string value, int encoding);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int numValues, IntPtr callBacks);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFArrayGetValueAtIndex(IntPtr array, int index);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern void CFRelease(IntPtr cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFRetain(IntPtr cf);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern void CFRunLoopStop(IntPtr runLoop);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFRunLoopGetCurrent();

        // ReSharper disable once UnusedMember.Local
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern IntPtr CFRunLoopGetMain();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern void CFRunLoopRun();

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        private static extern int CFRunLoopRunInMode(IntPtr mode, double seconds, int returnAfterSourceHandled);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern IntPtr FSEventStreamCreate(IntPtr allocator,
            FSEventStreamCallback callback, IntPtr context,
            IntPtr pathsToWatch,
            ulong sinceWhen,
            double latency,
            FSEventStreamCreateFlags flags);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern int FSEventStreamStart(IntPtr streamRef);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern void FSEventStreamStop(IntPtr streamRef);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern void FSEventStreamRelease(IntPtr streamRef);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern void FSEventStreamScheduleWithRunLoop(IntPtr streamRef,
            IntPtr runLoop,
            IntPtr runLoopMode);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        private static extern void FSEventStreamUnscheduleFromRunLoop(IntPtr streamRef,
            IntPtr runLoop,
            IntPtr runLoopMode);

        /// <summary>
        /// Native callback signature. eventPaths, eventFlags and eventIds are parallel arrays of
        /// numEvents entries, and Callback reads only eventFlags.
        /// </summary>
        private delegate void FSEventStreamCallback(
           IntPtr streamRef,
           IntPtr clientCallBackInfo,
           int numEvents,
           IntPtr eventPaths,
           IntPtr eventFlags,
           IntPtr eventIds);

        /// <summary>
        /// Stream creation options, passed to native code as a uint bit mask. StartLoop combines
        /// WatchRoot with FileEvents, the option that yields per-item flags.
        /// </summary>
        [Flags]
        private enum FSEventStreamCreateFlags : uint
        {
            // ReSharper disable once UnusedMember.Local
            None = 0x00000000,
            // ReSharper disable once UnusedMember.Local
            UseCFTypes = 0x00000001,
            // ReSharper disable once UnusedMember.Local
            NoDefer = 0x00000002,
            WatchRoot = 0x00000004,
            // ReSharper disable once UnusedMember.Local
            IgnoreSelf = 0x00000008,
            FileEvents = 0x00000010
        }

        /// <summary>
        /// Per-item flags found in the eventFlags array. Callback tests only Created and Removed.
        /// </summary>
        [Flags]
        private enum FSEventStreamEventFlagItem : uint
        {
            // ReSharper disable once UnusedMember.Local
            Created = 0x00000100,
            Removed = 0x00000200,
            // ReSharper disable once UnusedMember.Local
            InodeMetaMod = 0x00000400,
            // ReSharper disable once UnusedMember.Local
            Renamed = 0x00000800,
            // ReSharper disable once UnusedMember.Local
            Modified = 0x00001000,
            // ReSharper disable once UnusedMember.Local
            FinderInfoMod = 0x00002000,
            // ReSharper disable once UnusedMember.Local
            ChangeOwner = 0x00004000,
            // ReSharper disable once UnusedMember.Local
            XattrMod = 0x00008000,
            // ReSharper disable once UnusedMember.Local
            IsFile = 0x00010000,
            // ReSharper disable once UnusedMember.Local
            IsDir = 0x00020000,
            // ReSharper disable once UnusedMember.Local
            IsSymlink = 0x00040000
        }

        /// <summary>
        /// General per-event flags; no code in this class tests any of them.
        /// </summary>
        [Flags]
        private enum FSEventStreamEventFlag : uint
        {
            // ReSharper disable once UnusedMember.Local
            None = 0x00000000,
            // ReSharper disable once UnusedMember.Local
            MustScanSubDirs = 0x00000001,
            // ReSharper disable once UnusedMember.Local
            UserDropped = 0x00000002,
            // ReSharper disable once UnusedMember.Local
            KernelDropped = 0x00000004,
            // ReSharper disable once UnusedMember.Local
            EventIdsWrapped = 0x00000008,
            // ReSharper disable once UnusedMember.Local
            HistoryDone = 0x00000010,
            // ReSharper disable once UnusedMember.Local
            RootChanged = 0x00000020,
            // ReSharper disable once UnusedMember.Local
            FlagMount = 0x00000040,
            // ReSharper disable once UnusedMember.Local
            Unmount = 0x00000080
        }

        /// <summary>
        /// Native stream handle for the /Volumes watch. It is IntPtr.Zero when no stream exists,
        /// and StopLoop checks for that before tearing the stream down.
        /// </summary>
        private IntPtr connectFsEventStream = IntPtr.Zero;

        /// <summary>
        /// Run loop of the worker thread, retained with CFRetain so it stays valid after that
        /// thread ends. The worker thread writes it, and StopLoop releases and zeroes it.
        /// </summary>
        private IntPtr connectRunLoopRef = IntPtr.Zero;

        /// <summary>
        /// Set only when MountedKindleFolder is used in place of the FSEventStream.
        /// </summary>
        private System.IO.FileSystemWatcher _folderWatcher;

        /// <summary>
        /// Setting: a folder that stands for the mounted Kindle volume. When set, the folder is
        /// watched instead of /Volumes and the device is found there instead of through
        /// system_profiler and diskutil.
        /// </summary>
        public string MountedKindleFolder { get; set; }

        /// <summary>
        /// Captures the SynchronizationContext that is current on the constructing thread. The
        /// dispatcher is also passed on to the base constructor.
        /// </summary>
        public MacUsbHandler(IUIDispatcher dispatcher)
            : base(dispatcher)
        {
            originalSynchronizationContext = SynchronizationContext.Current;
            _dispatcher = dispatcher;
        }

        public override void StartWatch()
        {
            try
            {
                this.LogTrace("Starting watch");
                // Calling StopWatch first tears down any stream, watcher, thread and subscription
                // left from an earlier start, so calling StartWatch twice does not leave two
                // run-loop threads. It also clears the device slots, and the flag it clears is set
                // again on the next line.
                StopWatch();

                isAskForManualIdEntry = true;
                // Must come before StartLoop, which passes this field to FSEventStreamCreate.
                callback = Callback;
                // MountedKindleFolder selects the source: a folder watcher when it is set, the
                // /Volumes FSEventStream when it is null. StopWatch reads the same property to
                // decide what to tear down.
                if (MountedKindleFolder != null)
                {
                    _folderWatcher = WatchFolder(MountedKindleFolder);
                }
                else
                {
                // Start and stop methods are called from same thread. Mac FSEventStream doesn't work properly without a dedicated run loop thread.
                connectFsEventStream = StartLoop(out connectRunLoop, "/Volumes", "FSEventStreamConnect");
                }
                // Hot-plug registration runs in both branches, so devices that never mount as a
                // volume are still reported.
                _usbContext.RegisterHotPlug();

                // Forwards each hot-plug state change to OnMtpDeviceStateChanged.
                _usbDeviceStateChangedSubscription.Disposable = _usbContext.DeviceStateChangedStream.Subscribe(async x => await OnMtpDeviceStateChanged(x));

                this.LogTrace("Watch started");
            }
            catch (Exception e)
            {
                // Failures are logged with LogReport and rethrown to the caller.
                this.LogReport(e, "StartWatch exception");
                throw;
            }
        }

        public override void StopWatch()
        {
            try
            {
                this.LogTrace("Stopping watch");
                isAskForManualIdEntry = false;
                // Clearing both device slots means the next FindMountedFolder or DoFindPath builds
                // a new device instead of returning the earlier one.
                AttachingKindle = Option.None<IMountedDevice>();
                CurrentKindle = Option.None<IMountedDevice>();
                // Unschedule and release the FSEventStream
                _folderWatcher?.Dispose();
                _folderWatcher = null;
                // Only the FSEvents branch of StartWatch has a stream and thread to stop. StopLoop
                // returns IntPtr.Zero, which marks the stream as gone.
                if (MountedKindleFolder == null)
                {
                // Start and stop methods are called from same thread. Mac FSEventStream doesn't work properly without a dedicated run loop thread.
                connectFsEventStream = StopLoop(connectRunLoop, connectFsEventStream);
                }
                _usbContext.UnregisterHotPlug();

                // Assigning Disposable.Empty disposes the hot-plug subscription held until now.
                _usbDeviceStateChangedSubscription.Disposable = Disposable.Empty;

                this.LogTrace("Watch stopped");
            }
            catch (Exception e)
            {
                this.LogReport(e, "StopWatch exception");
                throw;
            }
        }

        /// <summary>
        /// Watches the parent of the Kindle folder: the folder appearing or vanishing is a volume
        /// mounted or removed.
        /// </summary>
        private System.IO.FileSystemWatcher WatchFolder(string folder)
        {
            // Example: "/Users/u/kindle/" becomes "/Users/u/kindle" once trailing separators are
            // trimmed, so the watcher observes "/Users/u" with the filter "kindle". Without the
            // trim, GetDirectoryName would return the folder itself, and the watcher would look
            // inside it instead of at it.
            var full = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            var watcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(full), System.IO.Path.GetFileName(full))
            {
                NotifyFilter = System.IO.NotifyFilters.DirectoryName
            };
            // The folder appearing counts as an attach and its disappearance as a removal (second
            // argument true). These handlers do not await the Task that TryDetectKindle returns.
            watcher.Created += (s, e) => TryDetectKindle(false, false);
            watcher.Deleted += (s, e) => TryDetectKindle(false, true);
            // Events start only after both handlers are attached.
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        private Option<IMountedDevice, KindleDetectStatus> FindMountedFolder()
        {
            // A missing folder means no device, reported as NotDetected. Otherwise the current
            // device is returned if there is one, or else a new device wrapping the folder path.
            // ValueOrFailure cannot throw here, because Else always yields a Some.
            if (!System.IO.Directory.Exists(MountedKindleFolder))
            {
                return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
            }

            // The device that is already connected is kept, as for a volume found by its serial.
            return CurrentKindle.Else(() => new MountedDevice(new GenericUsbDevice(MountedKindleFolder)).Some<IMountedDevice>())
                .Map(Option.Some<IMountedDevice, KindleDetectStatus>)
                .ValueOrFailure();
        }

        /// <summary>
        /// Builds a one-element CFArray holding the path and creates a stream with latency 0, so
        /// events are delivered without a batching delay. WatchRoot also reports changes to the
        /// watched path itself. The stream is then run on a new thread. StartLoop returns the
        /// stream handle, and the thread through loop.
        /// </summary>
        private IntPtr StartLoop(out Thread loop, string folder, string name)
        {
            this.LogTrace("StartLoop started");
            var cfStr = CFStringCreateWithCString(IntPtr.Zero, folder, 0);

            var cfArr = CFArrayCreate(IntPtr.Zero, new[] { cfStr }, 1, IntPtr.Zero);
            this.LogTrace("StartLoop FSEventStreamCreate");
            var fsEventStream = FSEventStreamCreate(IntPtr.Zero, callback, IntPtr.Zero, cfArr, FSEventStreamEventIdSinceNow, 0, FSEventStreamCreateFlags.WatchRoot | FSEventStreamCreateFlags.FileEvents);
            this.LogTrace("StartLoop CFRelease paths");
            // Both local CoreFoundation objects are released once the stream is created; every
            // later call uses only the stream handle.
            CFRelease(cfArr);
            this.LogTrace("StartLoop CFRelease path");
            CFRelease(cfStr);

            this.LogTrace("StartLoop creating thread");
            var scheduled = new ManualResetEventSlim(false);
            loop = new Thread(() =>
            {
                this.LogTrace("StartLoop thread start");
                // The run loop is retained and stored before scheduling, so StopLoop can
                // unschedule and stop it from another thread.
                connectRunLoopRef = CFRetain(CFRunLoopGetCurrent());
                FSEventStreamScheduleWithRunLoop(fsEventStream, connectRunLoopRef, kCFRunLoopDefaultMode);
                this.LogTrace("StartLoop thread FSEventStreamStart");
                FSEventStreamStart(fsEventStream);
                // Signals only after the stream has started, which tells the waiting caller that
                // connectRunLoopRef is set.
                scheduled.Set();
                this.LogTrace("StartLoop thread CFRunLoopRun");
                // Blocks this thread until StopLoop calls CFRunLoopStop on its run loop; the
                // thread then logs and ends.
                CFRunLoopRun();
                this.LogTrace("StartLoop thread finish");
            });
            loop.Name = name;
            this.LogTrace("StartLoop starting thread");
            loop.Start();
            // Waits until the worker has scheduled and started the stream. StartLoop therefore
            // returns only once connectRunLoopRef is valid, and a StopLoop that follows has a run
            // loop to stop.
            scheduled.Wait();
            scheduled.Dispose();
            this.LogTrace("StartLoop thread started");
            return fsEventStream;
        }

        /// <summary>
        /// Undoes StartLoop in reverse order. The stream is unscheduled, stopped and released
        /// first; then the run loop is stopped, the thread joined, and the retained run loop
        /// released. It always returns IntPtr.Zero, which the caller stores as the new stream
        /// handle.
        /// </summary>
        private IntPtr StopLoop(Thread loop, IntPtr fsEventStream)
        {
            this.LogTrace("StopLoop started");
            if (fsEventStream != IntPtr.Zero)
            {
                // Unscheduling uses the run loop that is still retained from the worker thread.
                FSEventStreamUnscheduleFromRunLoop(fsEventStream, connectRunLoopRef, kCFRunLoopDefaultMode);
                FSEventStreamStop(fsEventStream);
                FSEventStreamRelease(fsEventStream);
                fsEventStream = IntPtr.Zero;
            }
            if (loop != null)
            {
                this.LogTrace("StopLoop stopping thread");
                if (connectRunLoopRef != IntPtr.Zero)
                {
                    // Stopping the run loop makes CFRunLoopRun return on the worker. Join then
                    // waits for that thread to end before the retained reference is released.
                    CFRunLoopStop(connectRunLoopRef);
                    loop.Join();
                    CFRelease(connectRunLoopRef);
                    connectRunLoopRef = IntPtr.Zero;
                }
                // This clears only the parameter. connectRunLoop keeps the old Thread, and a
                // second call finds connectRunLoopRef already zero and skips the stop and the
                // join.
                loop = null;
            }
            return fsEventStream;
        }

        /// <summary>
        /// Runs on the worker run-loop thread for each batch of FSEvents. It copies numEvents flag
        /// words from the native array, then walks them in order. A Created or Removed item
        /// triggers TryDetectKindle, with the removal argument true when the Removed bit is set.
        /// Example: flags 0x300 carry both bits and give one call with removal true, while 0x100
        /// gives removal false.
        /// </summary>
        private unsafe void Callback(IntPtr streamRef, IntPtr clientCallBackInfo, int numEvents, IntPtr eventPaths,
            IntPtr eventFlags, IntPtr eventIds)
        {
            MacUsbHandler usbHandler;
            if (this != null)
            {
                // Records this handler under the stream handle in thisDict on every call.
                thisDict[streamRef] = this;
                usbHandler = this;
            }
            else
            {
                usbHandler = thisDict[streamRef];
            }

            // The flags are copied into a managed array before any detection runs, with each
            // 32-bit word read through an unsafe pointer.
            var eventFlagsArr = new uint[numEvents];

            var ptrStart = (uint*)eventFlags.ToPointer();
            for (var i = 0; i < numEvents; i++)
            {
                eventFlagsArr[i] = ptrStart[i];
            }

            for (var i = 0; i < numEvents; i++)
            {
                try
                {
                    var createdEventsFlags = eventFlagsArr[i] & (uint)FSEventStreamEventFlagItem.Created;
                    var removedEventsFlags = eventFlagsArr[i] & (uint)FSEventStreamEventFlagItem.Removed;

                    // While a search is running, this event and all later events in the batch are
                    // skipped, not queued.
                    if (!_findingKindleSync.Wait(0))
                        break;

                    if (createdEventsFlags > 0 || removedEventsFlags > 0)
                    {
                        usbHandler.SomeNotNull()
                            .MatchSome(x => x.TryDetectKindle(false, removedEventsFlags!=0));
                    }
                }
                catch (Exception e)
                {
                    // An error in one event is logged, and the loop goes on with the next event.
                    this.LogError("Error while trying detect kindle in loop.", e);
                }
            }
        }
    
        private async Task OnMtpDeviceStateChanged(DeviceState deviceState)
        {
            // Hot-plug events arriving while FindPath is searching are dropped.
            if (!_findingKindleSync.Wait(0))
                return;

            // DeviceAdded maps to TryDetectKindle with removal false and DeviceRemoved to removal
            // true.
            switch (deviceState)
            {
                case DeviceState.DeviceAdded:
                    await TryDetectKindle(false, false);
                    break;
                case DeviceState.DeviceRemoved:
                    await TryDetectKindle(false, true);
                    break;
                default:
                    // Any other state throws, which faults the Task this method returns.
                    throw new ArgumentOutOfRangeException("deviceState");
            }
        }

        protected override async Task<Option<IMountedDevice, KindleDetectStatus>> FindPath(bool useFastDetect)
        {
            try
            {
                // The event stays reset for the whole search, across every call RetryAsync makes,
                // so FSEvents and hot-plug notifications raised meanwhile are dropped. The finally
                // block sets it again even when the search throws.
                _findingKindleSync.Reset();
                // RetryAsync receives DoFindPath, a count of 1 for fast detection or 3 otherwise,
                // and 1000.
                return await UsbCommon.Extensions.OptionExtensions.RetryAsync(DoFindPath, useFastDetect ? 1 : 3, 1000);
            }
            finally
            {
                _findingKindleSync.Set();
            }
        }

        private Option<IMountedDevice, KindleDetectStatus> DoFindPath()
        {
            // With MountedKindleFolder set, no external tool runs and the folder alone decides the
            // result.
            if (MountedKindleFolder != null)
            {
                return FindMountedFolder();
            }

            try
            {
                // system_profiler writes the USB tree as a plist in XML. Its stdout is redirected
                // so it can be parsed here.
                var p = new Process
                {
                    StartInfo =
                    {
                        FileName = "system_profiler",
                        Arguments = "SPUSBDataType -xml",
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    }
                };
                p.Start();

                var doc = new XmlDocument();
                using (var reader = p.StandardOutput)
                {
                    string result = reader.ReadToEnd();
                    // Any text before "<plist" is cut off so LoadXml starts at the document. If
                    // "<plist" is missing, IndexOf returns -1, Substring throws, and the outer
                    // catch reports NotDetected.
                    int pStart = result.IndexOf("<plist");
                    result = result.Substring(pStart);
                    doc.LoadXml(result);
                }

                // Finds the first dictionary whose _name value contains "Kindle". In a plist, a
                // key's value is the key's next sibling element.
                var manufacturers = doc.SelectNodes("//key[. = '_name']");
                XmlNode kindleRoot = null;
                foreach (XmlNode node in manufacturers)
                {
                    var value = node.NextSibling.InnerText;
                    if (value != null && value.Contains("Kindle"))
                    {
                        kindleRoot = node.ParentNode;
                        break;
                    }
                }

                MountedDevice mounted = null;
                if (kindleRoot != null)
                {
                    // mount_point and serial_num are looked up in that dictionary and its
                    // descendants, and either may be missing.
                    var locationNode = kindleRoot.SelectSingleNode(".//key[. = 'mount_point']");
                    string mountPoint = locationNode?.NextSibling?.InnerText;
                    var serialNumNode = kindleRoot.SelectSingleNode(".//key[. = 'serial_num']");
                    Option<string> serialNum = serialNumNode
                        .SomeNotNull()
                        .FlatMap(x => x.NextSibling
                            .SomeNotNull()
                            .Map(s => s.InnerText));

                    // With no serial number, a dictionary whose manufacturer value, as an Option,
                    // Contains "Amazon" is used instead, and its serial_num is read. The return
                    // ends the lambda after the first match, and mountPoint still comes from the
                    // first dictionary.
                    serialNum.MatchNone(() =>
                    {
                        manufacturers = doc.SelectNodes("//key[. = 'manufacturer']");

                        foreach (XmlNode manufacturer in manufacturers)
                        {
                            var value = manufacturer.NextSibling.SomeNotNull().FlatMap(x => x.InnerText.SomeNotNull());
                            if (value.Contains("Amazon"))
                            {
                                kindleRoot = manufacturer.ParentNode;
                                serialNumNode = kindleRoot.SelectSingleNode(".//key[. = 'serial_num']");
                                serialNum = serialNumNode.SomeNotNull().FlatMap(x => x.NextSibling.SomeNotNull().Map(s => s.InnerText));
                                return;
                            }
                        }
                    });
                    // isCurrent is true only when a device is already held and its Pid equals the
                    // serial just found. In that case the held device is returned unchanged, so
                    // repeated searches keep the same object.
                    var isCurrent = CurrentKindle.FlatMap<bool>(x => serialNum.Map(s => x.Pid == s));
                    if (isCurrent.ValueOr(false))
                    {
                        return CurrentKindle.Match(Option.Some<IMountedDevice, KindleDetectStatus>, () => Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected));
                    }
                    // With no mount point listed, the MTP scan decides the result, carrying
                    // whatever serial was found.
                    if (string.IsNullOrWhiteSpace(mountPoint))
                    {
                        return TryToFindMtpDevice(serialNum);
                    }

                    // The serial is stored with the mount point when it is known; otherwise only
                    // the mount point is stored.
                    mounted = new MountedDevice(serialNum.Map(s => new GenericUsbDevice(s, mountPoint)).ValueOr(new GenericUsbDevice(mountPoint)));
                }

                // This second pass runs even when the first pass found a mount point. Entries
                // three array/dict levels deep that are named "Internal Storage" and whose
                // vendor_id contains "0x1949" or "Lab126" are checked for a medium whose mount
                // point diskutil can report.
                foreach (XmlNode node in doc.SelectNodes("//array/dict/array/dict/array/dict"))
                {
                    var name = node.SelectSingleNode("key[. = '_name']")?.NextSibling?.InnerText;
                    var serialNum = node.SelectSingleNode("key[. = 'serial_num']")
                            .SomeNotNull()
                            .FlatMap(x => x.NextSibling.SomeNotNull()
                                .FlatMap(s => s.InnerText.SomeNotNull()));
                    string vendorId = node.SelectSingleNode("key[. = 'vendor_id']")?.NextSibling?.InnerText ?? string.Empty;
                    if (name == "Internal Storage")
                    {
                        if (vendorId.Contains("0x1949") || vendorId.Contains("Lab126"))
                        {
                            // Media is a key followed by an array, and each dict in that array
                            // describes one medium.
                            var result = node.SelectSingleNode("key[. = 'Media']")?.NextSibling?.SelectNodes("dict");
                            if (result != null)
                                foreach (XmlNode mediaNode in result)
                                {
                                    var mediaName = mediaNode.SelectSingleNode("key[. = '_name']")?.NextSibling?.InnerText;
                                    var bsdName = mediaNode.SelectSingleNode("key[. = 'bsd_name']")?.NextSibling?.InnerText;
                                    if (mediaName == "Internal Storage" && !string.IsNullOrWhiteSpace(bsdName))
                                    {
                                        // The BSD name is quoted, with backslashes and double
                                        // quotes escaped, so it reaches diskutil as a single
                                        // argument.
                                        var diskutilProcess = new Process
                                        {
                                            StartInfo =
                                            {
                                                FileName = "diskutil",
                                                Arguments = "info \"" + bsdName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
                                                UseShellExecute = false,
                                                RedirectStandardOutput = true
                                            }
                                        };
                                        diskutilProcess.Start();

                                        using (var reader = diskutilProcess.StandardOutput)
                                        {
                                            string line;
                                            while ((line = reader.ReadLine()) != null)
                                            {
                                                // Example: the line "   Mount Point:
                                                // /Volumes/DEVICE" yields "/Volumes/DEVICE" after
                                                // cutting at "/Volumes/" and trimming. Mount points
                                                // outside /Volumes are skipped.
                                                if (line.Contains("Mount Point:") && line.Contains("/Volumes/"))
                                                {
                                                    var mountPoint = line.Substring(line.IndexOf("/Volumes/", StringComparison.InvariantCulture)).Trim();
                                                    if (!string.IsNullOrWhiteSpace(mountPoint))
                                                    {
                                                        // The first such mount point wins and replaces any
                                                        // device found in the first pass.
                                                        mounted = new MountedDevice(serialNum.Map(s => new GenericUsbDevice(s, mountPoint)).ValueOr(new GenericUsbDevice(mountPoint)));
                                                        return mounted.SomeNotNull<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                        }
                    }
                }

                // Falls back to the device from the first pass, or to NotDetected when mounted is
                // still null.
                return mounted.SomeNotNull<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
            }
            catch (OpenDeviceException)
            {
                // OpenDeviceException is reported as AnotherAppIsReadingUsb instead of
                // NotDetected.
                return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.AnotherAppIsReadingUsb);
            }
            catch (Exception e)
            {
                // Any other failure, such as a missing plist header or a process error, is logged
                // and reported as NotDetected.
                this.LogReport(e, "FindPath exception");

                return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
            }
        }

        private Option<IMountedDevice, KindleDetectStatus> TryToFindMtpDevice(Option<string> serialNum)
        {
            using (var deviceList = new RawDeviceList())
            {
                // Opens each raw MTP device in turn and disposes it right after the IsKindle
                // check; the first Kindle found ends the scan.
                var device = deviceList.FirstOrNone(x =>
                {
                    using (var openedDevice = new OpenedMtpDevice(ref x, false))
                    {
                        return openedDevice.IsKindle();
                    }
                });
                // A matching device becomes an MtpMacUsbDevice, which is given the serial only
                // when system_profiler supplied one.
                return device.Match(
                    device1 => !serialNum.HasValue ?
                        new MountedDevice(
                            new MtpMacUsbDevice(ref device1))
                                .Some<IMountedDevice, KindleDetectStatus>() :
                        new MountedDevice(
                            new MtpMacUsbDevice(serialNum.ValueOrFailure(),
                                ref device1)).Some<IMountedDevice, KindleDetectStatus>(),
                    () =>
                    {
                        // When no Kindle is among the MTP devices, the miss is logged as an error
                        // and reported as NotDetected.
                        this.LogError("TryToFindMtpDevice Mtp device not found");
                        return Option.None<IMountedDevice, KindleDetectStatus>(KindleDetectStatus.NotDetected);
                    });
            }
        }

        public override void Dispose()
        {
            // StopWatch releases the stream, thread, watcher and hot-plug registration. Disposing
            // the SerialDisposable afterwards also makes any later assignment to it dispose at
            // once.
            StopWatch();

            _usbDeviceStateChangedSubscription.Dispose();
        }
    }
}
