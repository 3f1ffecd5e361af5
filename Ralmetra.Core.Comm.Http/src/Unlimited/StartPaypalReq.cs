/*
 * Starts an unlimited subscription through PayPal at "unlimited/start/". It adds only two redirect
 * constants, one for success and one for cancel, and nothing in this class reads them.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public sealed class StartPaypalReq : StartUnlimitedReq
    {
        public const string PAYPAL_REDIRECT_OK     = "http://shop.example/ok/";
        public const string PAYPAL_REDIRECT_CANCEL = "http://shop.example/cancel/";

        public StartPaypalReq(string host) :
            base(host, "unlimited/start/")
        {
        }
    }
}
