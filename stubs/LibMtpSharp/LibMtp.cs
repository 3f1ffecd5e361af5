// Stand-in for LibMtpSharpStandardMacOS (libmtp binding for macOS): a host with no MTP device
// attached. Hot-plug registration works, no device is ever listed, so nothing is opened.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LibMtpSharpStandardMacOS.Exceptions;
using LibMtpSharpStandardMacOS.Structs;
using Optional;

namespace LibMtpSharpStandardMacOS
{
    public struct RawDevice
    {
        public uint BusLocation;
        public byte DeviceNumber;
    }

    /// <summary>The devices libmtp sees on the bus: none on this host.</summary>
    public sealed class RawDeviceList : IEnumerable<RawDevice>, IDisposable
    {
        private readonly List<RawDevice> _devices = new List<RawDevice>();

        public IEnumerator<RawDevice> GetEnumerator() => _devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => _devices.Clear();
    }

    public sealed class OpenedMtpDevice : IDisposable
    {
        public OpenedMtpDevice(ref RawDevice rawDevice, bool cached)
        {
            throw new OpenDeviceException($"No MTP device at bus {rawDevice.BusLocation}, device {rawDevice.DeviceNumber}");
        }

        public bool IsKindle() => false;

        public IEnumerable<StorageStruct> GetStorages() => Array.Empty<StorageStruct>();

        public Option<FileStruct> GetFile(uint storageId, string path) => Option.None<FileStruct>();

        public Option<FileStruct> GetDirectory(uint storageId, string path) => Option.None<FileStruct>();

        public IEnumerable<FileStruct> EnumerateFiles(uint storageId, uint parentId) => Array.Empty<FileStruct>();

        public uint CreateFolder(string name, uint storageId, uint parentId) => throw new OpenDeviceException("No MTP device");

        public void CopyFileToDevice(string sourcePath, string name, uint storageId, uint parentId) => throw new OpenDeviceException("No MTP device");

        public void DeleteObject(uint itemId) => throw new OpenDeviceException("No MTP device");

        public byte[] GetFileToByteArray(uint itemId) => throw new OpenDeviceException("No MTP device");

        public void Dispose()
        {
        }
    }
}

namespace LibMtpSharpStandardMacOS.Structs
{
    public struct StorageStruct
    {
        public uint Id;
    }

    public struct FileStruct
    {
        public uint ItemId;
        public string FileName;
        public long ModificationDate;
    }
}

namespace LibMtpSharpStandardMacOS.Exceptions
{
    public class OpenDeviceException : Exception
    {
        public OpenDeviceException(string message) : base(message)
        {
        }
    }
}

namespace LibMtpSharpStandardMacOS.Usb
{
    public enum DeviceState
    {
        DeviceAdded,
        DeviceRemoved
    }

    /// <summary>libusb hot-plug: registration is kept, no device arrives or leaves.</summary>
    public sealed class UsbContext
    {
        private readonly Subject<DeviceState> _states = new Subject<DeviceState>();

        public bool IsHotPlugRegistered { get; private set; }

        public IObservable<DeviceState> DeviceStateChangedStream => _states.AsObservable();

        public void RegisterHotPlug() => IsHotPlugRegistered = true;

        public void UnregisterHotPlug() => IsHotPlugRegistered = false;
    }
}
