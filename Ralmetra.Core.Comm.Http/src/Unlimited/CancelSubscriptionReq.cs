/*
 * Credentials-only POST to "unlimited/cancel/", using the user name and password from
 * UnlimitedPostReq.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class CancelSubscriptionReq : UnlimitedPostReq
    {
        public CancelSubscriptionReq(string host) :
            base(host, "unlimited/cancel/")
        {
        }
    }
}
