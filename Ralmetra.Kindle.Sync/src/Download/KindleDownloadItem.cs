using Daltevan.DownloadManager;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Sync.Download;

/// <summary>
/// A file the Kindle feature downloads for one publication (its local id) and one Kindle: the server
/// watermarks each copy for the device whose serial number it names.
/// </summary>
public abstract class KindleDownloadItem : IFileDownloadItem
{
    protected KindleDownloadItem(Guid localId, KindleDeviceSerialNumber kindleDeviceSerialNumber)
    {
        LocalId = localId;
        KindleDeviceSerialNumber = kindleDeviceSerialNumber ?? throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));
    }

    public Guid LocalId { get; }

    public KindleDeviceSerialNumber KindleDeviceSerialNumber { get; }

    public abstract Uri SourceUri { get; }

    public abstract string DestinationFileName { get; }

    public abstract object Clone();
}
