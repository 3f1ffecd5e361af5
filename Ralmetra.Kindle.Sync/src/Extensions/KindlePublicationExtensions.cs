using System.Globalization;
using Optional;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Sync.Mobi;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Extensions;

public static class KindlePublicationExtensions
{
    private const string DeviceFileExtension = ".azw";

    /// <summary>
    /// The name of the publication's file on the Kindle: its remote id with the .azw extension, the
    /// form the device side reads back as the remote id ("12345.azw").
    /// </summary>
    public static string GetDeviceAzwFileName(this IKindlePublication publication)
    {
        if (publication == null) throw new ArgumentNullException(nameof(publication));

        return publication.RemoteId.ToString(CultureInfo.InvariantCulture) + DeviceFileExtension;
    }

    /// <summary>
    /// Reads the text lengths from the publication's downloaded file for the given Kindle and
    /// stores them. Some(false) when the publication has no file for that Kindle; the exception
    /// when the file cannot be read.
    /// </summary>
    public static Option<bool, Exception> UpdateTextLength(this IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        if (publication == null) throw new ArgumentNullException(nameof(publication));

        try
        {
            var fileService = IoCContainer.Instance.Resolve<IKindlePublicationFileService>();
            return fileService.GetPublicationFileAbsolutePath(publication, kindleDeviceSerialNumber).Match(
                filePath =>
                {
                    MobiHeader header;
                    using (var stream = File.OpenRead(filePath))
                    {
                        header = IoCContainer.Instance.Resolve<IMobiHeaderReader>().Read(stream);
                    }

                    publication.UpdateTextLength(header.Mobi6TextLength, header.Kf8TextLength);
                    return Option.Some<bool, Exception>(true);
                },
                () => Option.Some<bool, Exception>(false));
        }
        catch (Exception e)
        {
            return Option.None<bool, Exception>(e);
        }
    }
}
