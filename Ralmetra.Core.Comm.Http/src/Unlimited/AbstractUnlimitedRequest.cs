namespace Ralmetra.Core.Comm.Http.Unlimited
{
    /// <summary>
    /// A subscription call of the catalogue service; it is signed with the request hash unless a
    /// call turns that off.
    /// </summary>
    public abstract class AbstractUnlimitedRequest : AbstractHttpRestRequest
    {
        public const string ARG_USER = "user";
        public const string ARG_PASS = "pass";
        public const string ARG_DEVICE = "dev";
        public const string ARG_PERIOD = "period";
        public const string ARG_CARD_CODE = "cc";
        public const string ARG_CARD_NUMBER = "cn";
        public const string ARG_CARD_EXPIRATION_MONTH = "cm";
        public const string ARG_CARD_EXPIRATION_YEAR = "cy";
        public const string ARG_CARD_OWNER = "co";
        public const string ARG_EXTERNAL_SERVICE = "ext";
        public const string ARG_EXTERNAL_SERVICE_DATA = "extdata";
        public const string ARG_PAYPAL_TOKEN = "token";
        public const string ARG_PROMO_IMAGE_WIDTH = "w";
        public const string ARG_PROMO_IMAGE_HEIGHT = "h";

        protected AbstractUnlimitedRequest(string host, string path) : base(host, path)
        {
        }

        protected override bool RequiresHash
        {
            get { return true; }
        }

        public long DeviceId
        {
            get { return GetQueryArg<long>(ARG_DEVICE); }
            set { SetQueryArg(ARG_DEVICE, value); }
        }
    }
}
