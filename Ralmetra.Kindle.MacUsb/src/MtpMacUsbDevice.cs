/*
 * Exposes a Kindle connected over MTP through the IUsbDevice file API. The constructor opens the
 * raw device and keeps the id of its first storage, which all later file and directory calls
 * target. File paths go through AdjustPath, which may put them under "documents"; directory paths
 * are used as given. Reads copy the whole device file into a MemoryStream. Writes first create any
 * missing folders, then spool the stream to a local temp file, because the transfer call takes a
 * file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LibMtpSharpStandardMacOS;
using LibMtpSharpStandardMacOS.Structs;
using Ralmetra.Kindle.MacUsb.Exceptions;
using Ralmetra.Kindle.UsbCommon;
using Ralmetra.Kindle.UsbCommon.Exceptions;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Kindle.MacUsb
{
    public class MtpMacUsbDevice : IUsbDevice
    {
        private readonly OpenedMtpDevice _openedMtpDevice;
        private readonly uint _storageId;

        /// <summary>
        /// The chained constructor runs first, so the device is opened and its storage chosen
        /// before the serial is checked. The serial is then stored in upper case, and the Kindle
        /// type is recognized from it.
        /// </summary>
        public MtpMacUsbDevice(string serial, ref RawDevice rawDevice) : this(ref rawDevice)
        {
            if (string.IsNullOrWhiteSpace(serial))
            {
                throw new ArgumentNullException(nameof(serial));
            }

            Pid = serial.ToUpper();
            Type = KindleType.Recognize(Pid);
        }
        
        public MtpMacUsbDevice(ref RawDevice rawDevice)
        {
            _openedMtpDevice = new OpenedMtpDevice(ref rawDevice, false);
            try
            {
                // Only the first storage reported is used. If there is none, ValueOrFailure
                // throws. The log receives a NoStorageOnMtpException wrapper, but "throw;"
                // rethrows the original exception, not the wrapper.
                _storageId = _openedMtpDevice.GetStorages()
                    .FirstOrNone()
                    .Map(x => x.Id)
                    .ValueOrFailure();
            }
            catch (Exception e)
            {
                this.LogReport(new NoStorageOnMtpException(e), "No storage detected");
                throw;
            }
        }

        public string Pid { get; private set; }

        /// <summary>
        /// Only UpdateUsingUserSerial sets this to true. The serial constructor leaves it false.
        /// </summary>
        public bool IsSerialEnteredManually { get; private set; }

        public KindleType Type { get; private set; }

        public void UpdateUsingUserSerial(string serial)
        {
            if (string.IsNullOrWhiteSpace(serial))
            {
                throw new ArgumentNullException(nameof(serial));
            }

            Pid = serial.ToUpper();
            IsSerialEnteredManually = true;
            Type = KindleType.Recognize(Pid);
        }

        public bool CheckDirectoryExists(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            // The path is not passed through AdjustPath, so a directory name is never moved under
            // "documents".
            return _openedMtpDevice.GetDirectory(_storageId, directoryPath).HasValue;
        }

        public bool CheckFileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // A bare file name with an extension is looked up under "documents", so "a.azw" is
            // checked as "documents/a.azw".
            var adjustedPath = AdjustPath(filePath);
            return _openedMtpDevice.GetFile(_storageId, adjustedPath).HasValue;
        }

        public void CreateDirectory(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            EnsureDirectoryExists(directoryPath);
        }

        public void DeleteFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            string adjustedPath = AdjustPath(filePath);

            // If the file is not found, nothing is deleted and no error is raised.
            _openedMtpDevice.GetFile(_storageId, adjustedPath)
                .MatchSome(x => _openedMtpDevice.DeleteObject(x.ItemId));
        }

        public string[] EnumerateFiles(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            // The returned paths join the caller's directoryPath with each file name. If the
            // directory is missing, the result is an empty array rather than an exception.
            return _openedMtpDevice.GetDirectory(_storageId, directoryPath).Match(
                d => _openedMtpDevice.EnumerateFiles(_storageId, d.ItemId)
                    .Select(x => Path.Combine(directoryPath, x.FileName))
                    .ToArray(),
                Array.Empty<string>);
        }

        public string[] EnumerateFiles(string directoryPath, string searchPattern)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            if (string.IsNullOrWhiteSpace(searchPattern))
            {
                throw new ArgumentNullException(nameof(searchPattern));
            }

            return _openedMtpDevice.GetDirectory(_storageId, directoryPath).Match(directory =>
                {
                    // Regex.Escape turns "*" into "\*", which is then replaced with ".*". The
                    // "^.*" prefix lets the pattern match any name that ends with it. Example:
                    // "*.azw" becomes "^.*.*\.azw$" and matches "Book.AZW", because the match
                    // ignores case. A "?" stays a literal character.
                    string pattern = "^.*" + Regex.Escape(searchPattern).Replace("\\*", ".*") + "$";

                    Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                    return _openedMtpDevice.EnumerateFiles(_storageId, directory.ItemId)
                        .Where(x => regex.IsMatch(x.FileName))
                        .Select(x => Path.Combine(directoryPath, x.FileName))
                        .ToArray();
                },
                Array.Empty<string>);
        }

        public DeviceFileInfo GetFileInfo(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(nameof(filePath));
            }

            var adjustedPath = AdjustPath(filePath);

            // The modification value goes to the single-argument DateTime constructor, so it is
            // read as ticks. A missing file gives an empty date rather than an exception.
            return new DeviceFileInfo(adjustedPath, _openedMtpDevice
                .GetFile(_storageId, adjustedPath)
                .Map(x => new DateTime(x.ModificationDate)));
        }

        public Stream OpenFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(nameof(filePath));
            }
            
            try
            {
                var adjustedPath = AdjustPath(filePath);

                // The whole file is read into memory. A missing file makes ValueOrFailure throw
                // with "File not found!". That exception is logged inside an MtpOpenFileException
                // and then rethrown unchanged.
                return _openedMtpDevice.GetFile(_storageId, adjustedPath)
                    .Map(@file => new MemoryStream(_openedMtpDevice.GetFileToByteArray(@file.ItemId)))
                    .ValueOrFailure("File not found!");
            }
            catch (Exception e)
            {
                this.LogReport(new MtpOpenFileException(filePath, e), "Exception in OpenFile method " + e.Message);
                throw;
            }
        }
        
        public void SaveFile(Stream stream, string filePath)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(nameof(filePath));
            }
            
            try
            {
                // Resetting the position copies the whole stream even if the caller has already
                // read from it. This needs a seekable stream.
                stream.Position = 0;
                string adjustedPath = AdjustPath(filePath);
                // Because of AdjustPath, a file name with an extension always gets a folder. The
                // folder is empty only for a bare name without an extension, such as "notes",
                // which is then copied to the root with no parent id.
                string folderPath = Path.GetDirectoryName(adjustedPath);
                
                if (string.IsNullOrWhiteSpace(folderPath))
                {
                    CopyFileToDevice(stream, adjustedPath, Option.None<uint>());
                    return;
                }

                // The folder is created first, then looked up again to get its item id for the
                // transfer.
                EnsureDirectoryExists(folderPath);
                
                _openedMtpDevice.GetDirectory(_storageId, folderPath)
                    .Match(directory => CopyFileToDevice(stream, adjustedPath, Option.Some(directory.ItemId)), () => throw new Exception("Directory should be created!"));
            }
            catch (Exception e)
            {
                this.LogReport(new MtpSaveFileException(filePath, e), "Exception in SaveFile method " + e.Message);
                throw;
            }
        }

        private void EnsureDirectoryExists(string directoryPath)
        {
            // The path is walked one level at a time, building the prefix with a trailing
            // separator. Example: "documents/books" looks up "documents/" and then
            // "documents/books/". Each missing level is created under the id of the previous
            // level. At the first level, where there is no parent yet, uint.MaxValue is passed as
            // the parent.
            var directoryNames = directoryPath.Split(Path.DirectorySeparatorChar);

            Option<uint> parentId = Option.None<uint>();
            string previousPath = string.Empty;

            foreach (var directoryName in directoryNames)
            {
                previousPath += string.Format("{0}{1}", directoryName, Path.DirectorySeparatorChar);
                Option<FileStruct> existingDirectory = _openedMtpDevice.GetDirectory(_storageId, previousPath);
                existingDirectory.Match(
                    directory => parentId = Option.Some(directory.ItemId),
                    () => parentId.Match(
                        id => parentId = Option.Some(_openedMtpDevice.CreateFolder(directoryName, _storageId, id)),
                        () => parentId = Option.Some(_openedMtpDevice.CreateFolder(directoryName, _storageId, uint.MaxValue))));
            }
        }

        private void CopyFileToDevice(Stream stream, string filePath, Option<uint> parentId)
        {
            // The device transfer reads from a local file path, so the stream is first written to
            // a temp file.
            string tempFilePath = Path.GetTempFileName();
            try
            {
                using (FileStream tempStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.CopyTo(tempStream);
                    // Disposing inside the using block flushes the data and releases the handle
                    // before the device call reads the file. The second dispose at the end of the
                    // block has no further effect.
                    tempStream.Dispose();
                    // Name plus extension gives back the plain file name. With no parent id,
                    // uint.MaxValue is passed, the same value used for top-level folders.
                    parentId.Match(
                        id => _openedMtpDevice.CopyFileToDevice(tempFilePath, Path.GetFileNameWithoutExtension(filePath) + Path.GetExtension(filePath), _storageId, id),
                        () => _openedMtpDevice.CopyFileToDevice(tempFilePath, Path.GetFileNameWithoutExtension(filePath) + Path.GetExtension(filePath), _storageId, UInt32.MaxValue));
                }
            }
            catch (Exception e)
            {
                // Failures here are logged and rethrown to the caller.
                this.LogReport(e, e.Message);
                throw;
            }
            finally
            {
                // The temp file is removed whether the transfer succeeded or threw.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
            }
        }

        /// <summary>
        /// The "documents" check is a case-sensitive substring test. So "mydocuments.txt" is left
        /// unchanged, "book.azw" becomes "documents/book.azw", and "system/config" has no extension
        /// and is also left unchanged.
        /// </summary>
        private static string AdjustPath(string path)
        {
            if (path.Contains("documents"))
            {
                return path;
            }
            if (!string.IsNullOrWhiteSpace(Path.GetExtension(path)))
            {
                return Path.Combine("documents", path);
            }

            return path;
        }

        /// <summary>
        /// This releases the MTP connection opened in the constructor.
        /// </summary>
        public void Dispose()
        {
            _openedMtpDevice.Dispose();
        }
    }
}
