/*
 * Posts to "unlimited/extend/" with a period id and a payment mode besides the inherited
 * credentials.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public class ExtendSubscriptionRequest : UnlimitedPostReq
    {
        public ExtendSubscriptionRequest(string host) :
            base(host, "unlimited/extend/")
        {
        }

        public long PeriodId
        {
            get { return GetQueryArg<long>(ARG_PERIOD); }
            set { SetQueryArg(ARG_PERIOD, value); }
        }

        /// <summary>
        /// Stored as its int value under key "p". Reading casts back without checking, so an
        /// undefined number comes out as an unnamed PaymentMode.
        /// </summary>
        public PaymentMode TransferKind
        {
            get { return (PaymentMode)GetQueryArg<int>("p"); }
            set { SetQueryArg("p", (int)value); }
        }
    }
}
