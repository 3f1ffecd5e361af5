using System;
using System.IO;
using System.Reactive;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Db.Publications;

/// <summary>
/// Files of the Kindle shelf under the Kindle document folder (KindleConfig.DocumentFolder): one
/// directory per publication (its FileName) holding the cover, and in it one directory per Kindle
/// (serial number) holding the copy the server made for that Kindle.
/// </summary>
public class KindlePublicationFileService : IKindlePublicationFileService
{
    private const string CoverFileName = "cover.jpg";

    /// <summary>
    /// Read from the stored configuration on first use.
    /// </summary>
    private readonly Lazy<string> _documentFolder = new(() =>
        IoCContainer.Instance.Resolve<IKindleSettingsReader>().GetSettings(config => config.DocumentFolder));

    public bool CoverFileExists(IKindlePublication publication) => File.Exists(GetCoverAbsolutePath(publication));

    public Option<Unit, Exception> DeleteCoverFile(IKindlePublication publication) =>
        Delete(() => DeleteFileIfPresent(GetCoverAbsolutePath(publication)));

    public Option<Unit, Exception> DeleteContentFilesForAllDevices(IKindlePublication publication) =>
        Delete(() =>
        {
            var publicationDirectory = GetPublicationDirectory(publication.FileName);
            if (!Directory.Exists(publicationDirectory))
            {
                return;
            }

            foreach (var deviceDirectory in Directory.GetDirectories(publicationDirectory))
            {
                Directory.Delete(deviceDirectory, true);
            }
        });

    public Option<Unit, Exception> DeleteContentFileForDevice(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));

        return Delete(() =>
        {
            var deviceDirectory = GetDeviceDirectory(publication, kindleDeviceSerialNumber);
            if (Directory.Exists(deviceDirectory))
            {
                Directory.Delete(deviceDirectory, true);
            }
        });
    }

    public string GetCoverAbsolutePath(IKindlePublication publication) => GetFileAbsolutePath(publication, CoverFileName);

    public int GetDownloadedBytes(IKindlePublicationContent content, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        if (content == null) throw new ArgumentNullException(nameof(content));
        if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));

        var filePath = Path.Combine(GetDeviceDirectory(content.Publication, kindleDeviceSerialNumber), content.RemoteFileName);
        return File.Exists(filePath) ? (int) new FileInfo(filePath).Length : 0;
    }

    public string GetFileAbsolutePath(IKindlePublication publication, string fileName) =>
        Path.Combine(GetPublicationDirectory(publication.FileName), fileName);

    public void CreatePublicationDirectory(string directoryName)
    {
        if (directoryName == null) throw new ArgumentNullException(nameof(directoryName));

        Directory.CreateDirectory(GetPublicationDirectory(directoryName));
    }

    /// <summary>
    /// The path of the publication's stored content for the Kindle; None when the publication has
    /// no content yet.
    /// </summary>
    public Option<string> GetPublicationFileAbsolutePath(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));

        return publication.Content.Map(content =>
            Path.Combine(GetDeviceDirectory(publication, kindleDeviceSerialNumber), content.RemoteFileName));
    }

    private string GetDeviceDirectory(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber) =>
        Path.Combine(GetPublicationDirectory(publication.FileName), kindleDeviceSerialNumber.ToString());

    private string GetPublicationDirectory(string directoryName) => Path.Combine(_documentFolder.Value, directoryName);

    private static void DeleteFileIfPresent(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    private static Option<Unit, Exception> Delete(Action delete)
    {
        try
        {
            delete();
            return Option.Some<Unit, Exception>(Unit.Default);
        }
        catch (Exception e)
        {
            return Option.None<Unit, Exception>(e);
        }
    }
}
