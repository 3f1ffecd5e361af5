/*
 * Gives MTP access to a connected Kindle's file system through a MediaDevices MediaDevice, behind
 * the IUsbDevice interface. Every file operation follows one path: validate the arguments, open
 * the device session, put the root directory in front of the path with AdjustPath, then call the
 * device. On any failure the operation logs, closes the session and rethrows the original
 * exception. After a successful call the session stays open until a SyncFinished domain event
 * arrives or the object is disposed. Two device events are subscribed only for trace logging.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.UsbCommon.Exceptions;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using MediaDevices;
using Optional;
using DeviceFileInfo = Ralmetra.Kindle.UsbCommon.DeviceFileInfo;

namespace Ralmetra.Kindle.WinUsb
{
    public class WindowsMtpDevice : IUsbDevice
    {
        /// <summary>
        /// Device session shared by every operation; each one calls Connect itself rather than
        /// relying on an earlier call having left it open.
        /// </summary>
        private readonly MediaDevice _mediaDevice;
        /// <summary>
        /// Prefix that AdjustPath adds to relative paths; WindowsUsbHandler supplies the first
        /// top-level directory with a trailing backslash.
        /// </summary>
        private readonly string _rootDir;
        /// <summary>
        /// Holds the SyncFinished subscription; assigning Disposable.Empty in Dispose disposes it.
        /// </summary>
        private readonly SerialDisposable _syncDisposable = new SerialDisposable();
        /// <summary>
        /// Collects the two device-event subscriptions so that Clear in Dispose unhooks both
        /// handlers.
        /// </summary>
        private readonly CompositeDisposable _mediaDeviceSubscriptions = new CompositeDisposable();

        public WindowsMtpDevice(string rootDir, MediaDevice mediaDevice)
        {
            // Whitespace counts as missing here, and it is reported as ArgumentNullException just
            // as null is.
            if (string.IsNullOrWhiteSpace(rootDir)) { throw new ArgumentNullException(nameof(rootDir)); }

            _rootDir = rootDir;
            _mediaDevice = mediaDevice ?? throw new ArgumentNullException(nameof(mediaDevice));
            // Closing the session when a sync finishes means the next operation reopens it through
            // its own Connect call.
            _syncDisposable.Disposable = EventsHub.EventsStream<Ralmetra.Kindle.Common.Events.DomainEvents.SyncFinished>().Subscribe(ev =>
            {
                if (_mediaDevice.IsConnected)
                {
                    _mediaDevice.Disconnect();
                }
            });
            InitMediaDeviceSubscriptions();
        }

        /// <summary>
        /// Without this constructor Pid and Type stay unset; with it a serial such as "g000ab" is
        /// stored as "G000AB" and Type is derived from that uppercased value.
        /// </summary>
        public WindowsMtpDevice(string serial, string rootDir, MediaDevice mediaDevice)
            : this(rootDir, mediaDevice)
        {
            if (string.IsNullOrWhiteSpace(serial)) { throw new ArgumentNullException(nameof(serial)); }

            Pid = serial.ToUpper();
            Type = KindleType.Recognize(Pid);
        }

        /// <summary>
        /// Wrapping the events as observables means disposing the subscriptions also removes the
        /// handlers from the device; both subscriptions only log.
        /// </summary>
        private void InitMediaDeviceSubscriptions()
        {
            Observable
                .FromEventPattern<EventHandler<MediaDeviceEventArgs>, MediaDeviceEventArgs>(
                    h => _mediaDevice.DeviceCapabilitiesUpdated += h,
                    h => _mediaDevice.DeviceCapabilitiesUpdated -= h)
                .Subscribe(e => LogMediaEventChange(e.EventArgs, nameof(_mediaDevice.DeviceCapabilitiesUpdated)))
                .DisposeWith(_mediaDeviceSubscriptions);

            Observable
                .FromEventPattern<EventHandler<MediaDeviceEventArgs>, MediaDeviceEventArgs>(
                    h => _mediaDevice.DeviceReset += h,
                    h => _mediaDevice.DeviceReset -= h)
                .Subscribe(e => LogMediaEventChange(e.EventArgs, nameof(_mediaDevice.DeviceReset)))
                .DisposeWith(_mediaDeviceSubscriptions);
        }

        /// <summary>
        /// Builds a multi-line trace entry from the event name, PnP id, hierarchy flag and
        /// operation state; 150 is only the initial StringBuilder capacity.
        /// </summary>
        private void LogMediaEventChange(MediaDeviceEventArgs eventArgs, string eventName)
        {
            var sb = new StringBuilder(150);
            sb.AppendLine("Event name: " + eventName);
            sb.AppendLine("PnpDeviceId: " + eventArgs.PnpDeviceId);
            sb.AppendLine($"{nameof(eventArgs.ChildHierarchyChanged)}: {eventArgs.ChildHierarchyChanged}");
            sb.AppendLine($"{nameof(eventArgs.OperationState)}: {eventArgs.OperationState}");
            
            this.LogTrace(sb.ToString());
        }

        public string Pid { get; private set; }

        /// <summary>
        /// Set to true only by UpdateUsingUserSerial; neither constructor sets it.
        /// </summary>
        public bool IsSerialEnteredManually { get; private set; }

        public KindleType Type { get; private set; }

        /// <summary>
        /// Replaces the serial taken from the device id with one the user typed, uppercasing it and
        /// recomputing Type the same way the serial constructor does.
        /// </summary>
        public void UpdateUsingUserSerial(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial)) { throw new ArgumentNullException(nameof(serial)); }

            Pid = serial.ToUpper();
            IsSerialEnteredManually = true;
            Type = KindleType.Recognize(Pid);
        }

        /// <summary>
        /// Returns whether the directory exists under the root; a connection or device error is
        /// logged, the session is closed and the exception is rethrown rather than turned into
        /// false.
        /// </summary>
        public bool CheckDirectoryExists(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) { throw new ArgumentNullException(nameof(directoryPath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(directoryPath);
                return _mediaDevice.DirectoryExists(adjustedPath);
            }
            catch (Exception ex)
            {
                this.LogError("CheckDirectoryExists error. Directory path: " + directoryPath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Same connect, adjust and rethrow pattern as CheckDirectoryExists, applied to a file
        /// path.
        /// </summary>
        public bool CheckFileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) { throw new ArgumentNullException(nameof(filePath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(filePath);
                return _mediaDevice.FileExists(adjustedPath);
            }
            catch (Exception ex)
            {
                this.LogError("CheckFileExists error. File path: " + filePath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Creates the directory at the root-prefixed path; failures close the session and rethrow.
        /// </summary>
        public void CreateDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) { throw new ArgumentNullException(nameof(directoryPath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(directoryPath);
                _mediaDevice.CreateDirectory(adjustedPath);
            }
            catch (Exception ex)
            {
                this.LogError("CreateDirectory error. Directory path: " + directoryPath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// SaveFile also calls this to remove an existing file before it uploads, so an error here
        /// also ends that upload.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) { throw new ArgumentNullException(nameof(filePath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(filePath);
                _mediaDevice.DeleteFile(adjustedPath);
            }
            catch (Exception ex)
            {
                this.LogError("DeleteFile error. File path: " + filePath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Returns the paths that MediaDevice.GetFiles reports for the root-prefixed directory.
        /// </summary>
        public string[] EnumerateFiles(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) { throw new ArgumentNullException(nameof(directoryPath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(directoryPath);
                return _mediaDevice.GetFiles(adjustedPath);
            }
            catch (Exception ex)
            {
                this.LogError("EnumerateFiles error. Directory path: " + directoryPath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// The library applies searchPattern, and only the directory itself is searched, not its
        /// subfolders.
        /// </summary>
        public string[] EnumerateFiles(string directoryPath, string searchPattern)
        {
            if (string.IsNullOrWhiteSpace(directoryPath)) { throw new ArgumentNullException(nameof(directoryPath)); }
            if (string.IsNullOrWhiteSpace(searchPattern)) { throw new ArgumentNullException(nameof(searchPattern)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(directoryPath);
                return _mediaDevice.GetFiles(adjustedPath, searchPattern, SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                this.LogError("EnumerateFiles error. Directory path: " + directoryPath + ", search pattern: " + searchPattern + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// The returned DeviceFileInfo holds the root-prefixed path rather than the caller's, and
        /// LastWriteTime is converted with the ToOption extension.
        /// </summary>
        public DeviceFileInfo GetFileInfo(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) { throw new ArgumentNullException(nameof(filePath)); }

            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(filePath);
                MediaFileInfo fileInfo = _mediaDevice.GetFileInfo(adjustedPath);
                return new DeviceFileInfo(adjustedPath, fileInfo.LastWriteTime.ToOption());
            }
            catch (Exception ex)
            {
                this.LogError("GetFileInfo error. File path: " + filePath + ".", ex);
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Downloads the whole file into a MemoryStream and rewinds it to position 0, so the caller
        /// reads from memory, not from the device, and owns the stream.
        /// </summary>
        public Stream OpenFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) { throw new ArgumentNullException(nameof(filePath)); }
            
            try
            {
                var stream = new MemoryStream();
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                string adjustedPath = AdjustPath(filePath);
                _mediaDevice.DownloadFile(adjustedPath, stream);
                stream.Position = 0;
                return stream;
            }
            catch (Exception ex)
            {
                // A wrapping MtpOpenFileException is reported, but it is the original exception
                // that is rethrown to the caller.
                this.LogReport(new MtpOpenFileException(filePath, ex), "OpenFile error. File path: " + filePath + ".");
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Overwrites a device file: it rewinds the input stream, deletes any existing file at the
        /// path, then uploads the stream.
        /// </summary>
        public void SaveFile(Stream stream, string filePath)
        {
            if (stream == null) { throw new ArgumentNullException(nameof(stream)); }
            if (string.IsNullOrWhiteSpace(filePath)) { throw new ArgumentNullException(nameof(filePath)); }
            
            try
            {
                _mediaDevice.Connect(MediaDeviceAccess.Default, MediaDeviceShare.Default, false);
                // Rewinding makes the upload start at byte 0 wherever the caller left the stream;
                // a stream that cannot seek throws here and goes through the catch below.
                stream.Position = 0;
                string adjustedPath = AdjustPath(filePath);
                // CheckFileExists and DeleteFile reconnect and call AdjustPath again, which leaves
                // the path unchanged because it already starts with the root.
                if (CheckFileExists(adjustedPath))
                {
                    DeleteFile(adjustedPath);
                }

                _mediaDevice.UploadFile(stream, adjustedPath);
            }
            catch (Exception ex)
            {
                // As in OpenFile, the wrapper exception is only reported, and the original is the
                // one rethrown.
                this.LogReport(new MtpSaveFileException(filePath, ex), "SaveFile error. File path: " + filePath + ".");
                _mediaDevice.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Prefixes the root only when the path does not already start with it, using a
        /// case-sensitive StartsWith. For example, with root "Root\" the path "docs\a.txt" becomes
        /// "Root\docs\a.txt", while "Root\docs\a.txt" is returned as it is.
        /// </summary>
        private string AdjustPath(string path)
        {
            if (!path.StartsWith(_rootDir))
            {
                path = Path.Combine(_rootDir, path);
            }

            return path;
        }

        /// <summary>
        /// The event-driven disconnect and the logging hooks are stopped first, so nothing else
        /// touches the device while it is closed and disposed.
        /// </summary>
        public void Dispose()
        {
            _syncDisposable.Disposable = Disposable.Empty;
            _mediaDeviceSubscriptions.Clear();
            if (_mediaDevice.IsConnected)
            {
                _mediaDevice.Disconnect();
            }
            _mediaDevice.Dispose();
        }
    }
}
