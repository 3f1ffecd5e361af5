/*
 * Declares removing one publication's content, by local id, for one device, and removing many
 * publications' content, by remote id, for all devices.
 */
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Domain.Publications
{
    public interface IKindleRemoveFileWorkflow
    {
        void RemovePublicationContentForDevice(Guid publicationId, KindleDeviceSerialNumber kindleDeviceSerialNumber);
        IEnumerable<Guid> RemovePublicationsContentForAllDevices(IEnumerable<long> remotePublicationIds);
    }
}
