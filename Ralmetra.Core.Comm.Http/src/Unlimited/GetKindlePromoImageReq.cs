/*
 * Fetches a promo image sized by the given width and height from "unlimited/promo/kindle/". It
 * builds on HardwareSpecificReq but overrides RequiresHash to false, and both dimensions go out as
 * plain int query arguments with no range check here.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public sealed class GetKindlePromoImageReq : HardwareSpecificReq
    {
        public GetKindlePromoImageReq(string host) :
            base(host, "unlimited/promo/kindle/")
        {
        }

        protected override bool RequiresHash
        {
            get { return false; }
        }

        public int ImageWidth
        {
            get { return GetQueryArg<int>(ARG_PROMO_IMAGE_WIDTH); }
            set { SetQueryArg(ARG_PROMO_IMAGE_WIDTH, value); }
        }

        public int ImageHeight
        {
            get { return GetQueryArg<int>(ARG_PROMO_IMAGE_HEIGHT); }
            set { SetQueryArg(ARG_PROMO_IMAGE_HEIGHT, value); }
        }
    }
}
