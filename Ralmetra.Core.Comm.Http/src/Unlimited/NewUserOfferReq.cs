/*
 * Request to "unlimited/new-user/" that adds no arguments beyond HardwareSpecificReq.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class NewUserOfferReq : HardwareSpecificReq
    {
        public NewUserOfferReq(string host) :
            base(host, "unlimited/new-user/")
        {
        }
    }
}
