/*
 * Bundles what activation needs: the server's activation response, the device serial number and a
 * nullable DatFilePath.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Domain;

public interface IKindleActivationPayload
{
    ActivationUnlimitedResponse Response { get; }
    KindleDeviceSerialNumber SerialNumber { get; }
    string? DatFilePath { get; }
}
