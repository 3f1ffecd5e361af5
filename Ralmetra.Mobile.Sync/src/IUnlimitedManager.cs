/*
 * Declares processing of an AbstractUnlimitedResponse.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Mobile.Sync;

public interface IUnlimitedManager
{
    void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse);
}
