/*
 * Posts a PayPal token to "unlimited/commit/paypal/" together with the user name and password
 * inherited from UnlimitedPostReq.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class PaypalCommitReq : UnlimitedPostReq
    {
        public PaypalCommitReq(string host) :
            base(host, "unlimited/commit/paypal/")
        {
        }

        public string PaypalToken
        {
            get { return GetQueryArg<string>(ARG_PAYPAL_TOKEN); }
            set { SetQueryArg(ARG_PAYPAL_TOKEN, value); }
        }
    }
}
