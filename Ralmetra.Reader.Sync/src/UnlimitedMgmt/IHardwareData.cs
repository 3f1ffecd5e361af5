/*
 * Supplies a HardwareData value to callers on request.
 */
using Ralmetra.Core.Comm.Http.Unlimited;

namespace Ralmetra.Reader.Sync.UnlimitedMgmt
{
    public interface IHardwareData
    {
        HardwareData GetHardwareData();
    }
}
