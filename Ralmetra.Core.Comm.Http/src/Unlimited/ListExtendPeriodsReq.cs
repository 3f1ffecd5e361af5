/*
 * Request to "unlimited/extend/choose/" that adds no arguments beyond what HardwareSpecificReq
 * supplies.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class ListExtendPeriodsReq : HardwareSpecificReq
    {
        public ListExtendPeriodsReq(string host) :
            base(host, "unlimited/extend/choose/")
        {
        }
    }
}
