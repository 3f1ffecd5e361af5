/*
 * Reads, writes and detects a Kindle's serial number. The file-based methods take a tree URI
 * string for the Kindle root, find its documents folder through the storage access framework, and
 * read or create ralmetra_settings.dat there, returning the URI of the file found or created.
 * DetectSerialNumber instead reads the serial from the attached USB device, asking the user for
 * USB permission first when needed and awaiting the answer as an event. Apart from the argument
 * checks, most failures are logged and returned as None rather than thrown.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.Net;
using AndroidX.DocumentFile.Provider;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using static Ralmetra.Mobile.Kindle.Events.UsbEvents;
using Ralmetra.Mobile.Kindle.Exceptions;
using Ralmetra.Mobile.Kindle.Extensions;
using Optional;
using Optional.Collections;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;
using Platform = Xamarin.Essentials.Platform;

namespace Ralmetra.Mobile.Kindle
{
    internal class KindleSerialNumberManager : IKindleSerialNumberManager
    {
        /// <summary>
        /// Matched case-insensitively when looking for an existing file, and used verbatim when
        /// creating one.
        /// </summary>
        private const string SerialNumberFileName = "ralmetra_settings.dat";
        private const string DatMimeType = "application/dat";
        private const string DocumentsDirectoryName = "documents";

        /// <summary>
        /// Returns the serial together with the URI of the file it came from. An empty file, or a
        /// missing documents folder or file, gives None.
        /// </summary>
        public Option<KindleDeviceInfo> ReadSerialNumberFromFile(string path)
        {
            this.LogDebug("ReadSerialNumberFromFile path=" + path);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(path));
            }

            try
            {
                // The file is looked up as <root>/documents/ralmetra_settings.dat. The folder and
                // file names are matched case-insensitively, and the first match is used.
                return GetDocumentsDirectory(Uri.Parse(path))
                    .FlatMap(GetSerialNumberFile)
                    .Match(
                        file =>
                        {
                            try
                            {
                                var filePath = file.Uri.ToString();

                                // An empty read counts as no serial, so a file that exists but
                                // holds nothing is treated like a missing one.
                                string serialNumber = file.Uri.ReadContentAsString();
                                if (string.IsNullOrEmpty(serialNumber))
                                {
                                    return Option.None<KindleDeviceInfo>();
                                }

                                this.LogDebug("ReadSerialNumberFromFile read serial \"" + serialNumber + "\" from file " + filePath);

                                return Option.Some(new KindleDeviceInfo(KindleDeviceSerialNumber.Create(serialNumber),
                                    filePath));
                            }
                            catch (Exception e)
                            {
                                this.LogReport(e, "ReadSerialNumberFromFile exception during read");

                                return Option.None<KindleDeviceInfo>();
                            }
                        },
                        Option.None<KindleDeviceInfo>);
            }
            catch (Exception e)
            {
                // Errors raised outside the file read, such as those from Uri.Parse, FromTreeUri
                // or ListFiles, land here. They are wrapped in KindleSerialNumberManagerException
                // and reported, and the method falls through to None.
                this.LogReport(
                    new KindleSerialNumberManagerException(e),
                    $"{nameof(ReadSerialNumberFromFile)} exception {e}");
            }

            return Option.None<KindleDeviceInfo>();
        }

        /// <summary>
        /// Returns the URI of the file that holds the serial. Existing contents are never compared
        /// with the given serial: when path already resolves to the serial file, path is returned
        /// as it is and nothing is written.
        /// </summary>
        public Option<string> StoreSerialNumberInFile(string path, KindleDeviceSerialNumber serialNumber)
        {
            this.LogDebug($"{nameof(StoreSerialNumberInFile)} {nameof(path)}" + "=" + path + " " + $"{nameof(serialNumber)}" + "=" + serialNumber);

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(path));
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(serialNumber));
            }

            // True only when path itself names a file called ralmetra_settings.dat. A tree root
            // path gives false, so a file already present inside documents is not detected at this
            // step, and CreateFile runs.
            if (IsSerialNumberFileExistsAtPath(path))
            {
                return path.Some();
            }

            // A missing documents folder gives None, and the folder is not created here.
            // Exceptions from GetDocumentsDirectory propagate to the caller, while those from
            // CreateFile and WriteContent are reported and give None.
            return GetDocumentsDirectory(Uri.Parse(path))
                .FlatMap(documents =>
                {
                    try
                    {
                        var serialNumberFile = documents.CreateFile(DatMimeType, SerialNumberFileName);
                        var filePath = serialNumberFile.Uri.ToString();

                        this.LogDebug("StoreSerialNumberInFile storing serial in file " + filePath);
                        serialNumberFile.Uri.WriteContent(serialNumber);

                        return Option.Some(filePath);
                    }
                    catch (Exception e)
                    {
                        this.LogReport(
                            new KindleSerialNumberManagerException(e),
                            $"{nameof(StoreSerialNumberInFile)} exception {e}");

                        return Option.None<string>();
                    }
                });
        }

        /// <summary>
        /// Gives None when no Kindle is attached, when the user denies permission, when the device
        /// reports an empty serial, or when an exception occurs.
        /// </summary>
        public async Task<Option<string>> DetectSerialNumber()
        {
            return await Platform.AppContext.GetAttachedKindleDevice()
                .MatchAsync(
                    async device =>
                    {
                        try
                        {
                            return await Platform.AppContext.GetUsbManager()
                                .MapAsync(async manager =>
                                {
                                    // When permission is already granted the serial is returned at
                                    // once, with an empty serial mapped to None.
                                    if (manager.HasPermission(device))
                                    {
                                        this.LogDebug("DetectSerialNumber Has user permission");

                                        return string.IsNullOrEmpty(device.SerialNumber)
                                            ? Option.None<string>()
                                            : Option.Some(device.SerialNumber);
                                    }

                                    this.LogDebug($"{nameof(DetectSerialNumber)} sending permission intent {device.VendorId}");
                                    // ask for permission - as it is required to read a serial number
                                    SendPermissionIntent(manager, device);

                                    // Waits for the first PermissionResponse whose VendorId
                                    // matches this device, ignoring responses for other vendors.
                                    // There is no timeout, so the task stays pending until a
                                    // matching response is published.
                                    var resp = await EventsHub
                                        .EventsStream<PermissionResponse>()
                                        .Where(x => x.VendorId == device.VendorId)
                                        .FirstAsync();

                                    this.LogDebug($"{nameof(DetectSerialNumber)} Has user permission? {resp.IsGranted}");

                                    // A denial and an empty serial both yield None.
                                    if (!resp.IsGranted || string.IsNullOrEmpty(device.SerialNumber))
                                    {
                                        return Option.None<string>();
                                    }

                                    return device.SerialNumber.Some();
                                });
                        }
                        catch (Exception e)
                        {
                            this.LogReport(
                                new KindleSerialNumberManagerException(e),
                                $"{nameof(DetectSerialNumber)} exception {e}");
                        }

                        return Option.None<string>();
                    }, Option.None<string>);
        }

        /// <summary>
        /// Builds an immutable broadcast PendingIntent with request code 0 and the bare
        /// ActionUsbPermission action, then hands it to UsbManager with the device. The user's
        /// answer is expected back as the PermissionResponse event that DetectSerialNumber awaits.
        /// </summary>
        private static void SendPermissionIntent(UsbManager manager, UsbDevice device)
        {
            var permissionIntent = PendingIntent.GetBroadcast(Platform.AppContext, 0,
                 new Intent(UsbBroadcastReceiver.ActionUsbPermission),
                 PendingIntentFlags.Immutable);

            manager.RequestPermission(device, permissionIntent);
        }

        /// <summary>
        /// Lists only the direct children of the tree root and takes the first directory named
        /// documents, in any letter case.
        /// </summary>
        private static Option<DocumentFile> GetDocumentsDirectory(Uri uri)
        {
            return DocumentFile.FromTreeUri(Platform.AppContext, uri)
                .ListFiles()
                .FirstOrNone(x => x.IsDirectory && DocumentsDirectoryName.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Applies the same first-match, case-insensitive rule to the file inside documents.
        /// Directories with that name are skipped because IsFile is required.
        /// </summary>
        private static Option<DocumentFile> GetSerialNumberFile(DocumentFile directory)
        {
            return directory.ListFiles()
                .FirstOrNone(x => x.IsFile && SerialNumberFileName.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
        }

        private static Option<DocumentFile> GetFile(Uri uri)
        {
            return DocumentFile.FromTreeUri(Platform.AppContext, uri)
                .SomeNotNull();
        }

        /// <summary>
        /// Resolves path itself, not its documents folder, and returns true only when that document
        /// is a file with the serial file's name. An unresolved document gives false.
        /// </summary>
        private static bool IsSerialNumberFileExistsAtPath(string path)
        {
            var file = GetFile(Uri.Parse(path));

            return file.Map(x => x.IsFile && SerialNumberFileName.Equals(x.Name, StringComparison.OrdinalIgnoreCase)).ValueOr(false);
        }
    }
}
