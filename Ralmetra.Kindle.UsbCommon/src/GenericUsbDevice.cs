/*
 * Gives file access to a device that is mounted as an ordinary directory. Each public method
 * rejects a null or blank path, maps it onto the mount point through AdjustPath, then calls
 * System.IO. Identity (Pid, Type, IsSerialEnteredManually) comes from a serial, either at
 * construction or later through UpdateUsingUserSerial; the constructor that takes only a mount
 * point leaves Pid and Type null until that call. Paths returned by EnumerateFiles already start
 * with the mount point, so they can be passed back to the other methods unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Optional;

namespace Ralmetra.Kindle.UsbCommon
{
    public class GenericUsbDevice : IUsbDevice, IDisposable
    {
        private readonly string _mountPoint;

        public GenericUsbDevice(string mountPoint)
        {
            if (string.IsNullOrWhiteSpace(mountPoint))
                throw new ArgumentNullException(nameof(mountPoint));

            _mountPoint = mountPoint;
        }

        public GenericUsbDevice(string serial, string mountPoint) : this(mountPoint)
        {
            if (string.IsNullOrWhiteSpace(serial))
                throw new ArgumentNullException(nameof(serial));

            // Upper-cased before it is stored; Recognize ignores case, so the casing affects only
            // Pid.
            Pid = serial.ToUpper();
            Type = KindleType.Recognize(Pid);
        }

        public string Pid { get; private set; }
        public bool IsSerialEnteredManually { get; private set; }
        public KindleType Type { get; private set; }

        /// <summary>
        /// Does the same upper-casing and recognition as the two-argument constructor, and also
        /// marks the serial as user-entered; that flag is otherwise false.
        /// </summary>
        public void UpdateUsingUserSerial(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial))
                throw new ArgumentNullException(nameof(serial));

            Pid = serial.ToUpper();
            IsSerialEnteredManually = true;
            Type = KindleType.Recognize(Pid);
        }

        public bool CheckDirectoryExists(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));

            return Directory.Exists(AdjustPath(directoryPath));
        }

        public bool CheckFileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            return File.Exists(AdjustPath(filePath));
        }

        public void CreateDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));

            Directory.CreateDirectory(AdjustPath(directoryPath));
        }

        public void DeleteFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            File.Delete(AdjustPath(filePath));
        }

        public string[] EnumerateFiles(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));

            // Entries come back as full paths under the mount point. ToArray reads the whole
            // directory at once, so a missing directory throws here.
            return Directory.EnumerateFiles(AdjustPath(directoryPath)).ToArray();
        }

        public string[] EnumerateFiles(string directoryPath, string searchPattern)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
                throw new ArgumentNullException(nameof(directoryPath));
            if (string.IsNullOrWhiteSpace(searchPattern))
                throw new ArgumentNullException(nameof(searchPattern));

            return Directory.EnumerateFiles(AdjustPath(directoryPath), searchPattern).ToArray();
        }

        public DeviceFileInfo GetFileInfo(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var file = new FileInfo(AdjustPath(filePath));

            // DateTime is a value type, so SomeNotNull always gives Some here.
            return new DeviceFileInfo(file.FullName, file.LastWriteTime.SomeNotNull());
        }

        public Stream OpenFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // FileMode.Open throws if the file is absent and does not truncate it; the caller owns
            // the stream and must dispose it.
            return File.Open(AdjustPath(filePath), FileMode.Open, FileAccess.ReadWrite);
        }

        public void SaveFile(Stream stream, string filePath)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException(nameof(filePath));

            // A writable FileStream already open on exactly this path needs no copy. The name is
            // compared as a full path after AdjustPath.
            var fstream = stream as FileStream;
            if (fstream != null && Path.GetFullPath(fstream.Name) == Path.GetFullPath(AdjustPath(filePath)) && fstream.CanWrite)
                return;

            // File.Create replaces any existing content. The source is rewound before copying so
            // that an already-read stream still copies whole, which requires a seekable stream.
            using (var file = File.Create(AdjustPath(filePath)))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(file);
            }
        }

        private string AdjustPath(string path)
        {
            // Example: with mount point E:\ the path documents becomes E:\documents, while
            // E:\documents\a.azw already starts with the mount point and is kept as is.
            if (!path.StartsWith(_mountPoint))
                path = Path.Combine(_mountPoint, path);

            return path;
        }

        /// <summary>
        /// Holds no handles; streams from OpenFile belong to the caller.
        /// </summary>
        public void Dispose() {}
    }
}
