/*
 * Request to "unlimited/start/choose/" that adds no arguments beyond what HardwareSpecificReq
 * supplies.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class ListStartPacketsReq : HardwareSpecificReq
    {
        public ListStartPacketsReq(string host) :
            base(host, "unlimited/start/choose/")
        {
        }
    }
}
