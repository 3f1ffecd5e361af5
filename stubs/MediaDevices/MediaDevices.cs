// Stand-in for MediaDevices (Windows Portable Devices wrapper): a host with no portable device.
// GetDevices lists none, so no MediaDevice is ever handed out and no device call is reached.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaDevices
{
    public enum MediaDeviceAccess { Default, GenericRead, GenericWrite }

    public enum MediaDeviceShare { Default, Read, Write, Delete }

    public class MediaDeviceEventArgs : EventArgs
    {
        public string PnpDeviceId { get; set; }
        public bool? ChildHierarchyChanged { get; set; }
        public int? OperationState { get; set; }
    }

    public class MediaFileInfo
    {
        public string FullName { get; set; }
        public DateTime? LastWriteTime { get; set; }
    }

    public sealed class MediaDevice : IDisposable
    {
        private MediaDevice(string deviceId) => DeviceId = deviceId;

        public string DeviceId { get; }
        public bool IsConnected { get; private set; }

        public event EventHandler<MediaDeviceEventArgs> DeviceCapabilitiesUpdated;
        public event EventHandler<MediaDeviceEventArgs> DeviceReset;

        public static IEnumerable<MediaDevice> GetDevices() => Array.Empty<MediaDevice>();

        public void Connect(MediaDeviceAccess access = MediaDeviceAccess.Default, MediaDeviceShare share = MediaDeviceShare.Default, bool enableCache = false) => IsConnected = true;

        public void Disconnect() => IsConnected = false;

        public IEnumerable<string> EnumerateDirectories(string path) => throw NoDevice();
        public bool DirectoryExists(string path) => throw NoDevice();
        public bool FileExists(string path) => throw NoDevice();
        public void CreateDirectory(string path) => throw NoDevice();
        public void DeleteFile(string path) => throw NoDevice();
        public string[] GetFiles(string path) => throw NoDevice();
        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => throw NoDevice();
        public MediaFileInfo GetFileInfo(string path) => throw NoDevice();
        public void DownloadFile(string path, Stream stream) => throw NoDevice();
        public void UploadFile(Stream stream, string path) => throw NoDevice();

        public void Dispose() => Disconnect();

        private Exception NoDevice() => new IOException($"Portable device {DeviceId} is not attached");
    }
}
