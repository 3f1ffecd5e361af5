/*
 * Manages the files behind a publication: cover images, per-device content files and the
 * publication directory. The delete methods report success as Unit and failure as an Exception
 * value inside Option<Unit, Exception>. The path methods return absolute paths. The per-device
 * publication file path is an Option and may be None.
 */
using System;
using System.Reactive;
using JetBrains.Annotations;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;
using Optional;
using Optional.Linq;

namespace Ralmetra.Kindle.Db.Publications;

public interface IKindlePublicationFileService
{
    bool CoverFileExists(IKindlePublication publication);
    Option<Unit, Exception> DeleteCoverFile(IKindlePublication publication);
    Option<Unit, Exception> DeleteContentFilesForAllDevices(IKindlePublication publication);

    Option<Unit, Exception> DeleteContentFileForDevice(IKindlePublication publication,
        [NotNull] KindleDeviceSerialNumber kindleDeviceSerialNumber);

    string GetCoverAbsolutePath(IKindlePublication publication);

    /// <summary>
    /// Reports how many bytes of the content have been downloaded for the given device. Both
    /// arguments are marked NotNull.
    /// </summary>
    int GetDownloadedBytes([NotNull] IKindlePublicationContent content,
        [NotNull] KindleDeviceSerialNumber kindleDeviceSerialNumber);

    string GetFileAbsolutePath(IKindlePublication publication, string fileName);

    void CreatePublicationDirectory(string directoryName);

    Option<string> GetPublicationFileAbsolutePath(IKindlePublication publication,
        [NotNull] KindleDeviceSerialNumber kindleDeviceSerialNumber);
}
