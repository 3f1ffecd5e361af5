/*
 * Declares a single activation operation that takes its response, serial number and file path from
 * one payload.
 */
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;

namespace Ralmetra.Kindle.Domain;

public interface IKindleActivationWorkflow
{
    void Activate(IKindleActivationPayload payload);
}
