/*
 * Declares deleting a publication's content for one device or for all devices, and storing content
 * metadata for a publication on a device. Deletions return Option<Unit, Exception>, so callers
 * read success as Unit and failure as the carried exception.
 */
using System.Reactive;
using Ralmetra.Core.Comm.Data.Metadata;
using Optional;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Domain.Publications;
#nullable enable
public interface IKindlePublicationContentService
{
    Option<Unit, Exception> DeletePublicationContentForDevice(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber);
    Option<Unit, Exception> DeletePublicationContentForAllDevices(IKindlePublication publication);
    void StoreContentInfo(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber, DocMetadata metadata);
}
