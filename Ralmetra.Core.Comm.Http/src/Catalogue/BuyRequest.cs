/*
 * Builds a purchase request sent as POST, with its options held as named query arguments through
 * the base class's GetQueryArg and SetQueryArg helpers.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class BuyRequest : AbstractDownloadRequest
    {
        public BuyRequest(string host)
            : base(host)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// Protected so subclasses can target another path while keeping the POST setup that the
        /// public constructor also applies.
        /// </summary>
        protected BuyRequest(string host, string path)
            : base(host, path)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        /// <summary>
        /// The point count is stored as an int under CATALOGUE_ARG_POINTS.
        /// </summary>
        public int PointsToUse
        {
            get { return GetQueryArg<int>(CATALOGUE_ARG_POINTS); }
            set { SetQueryArg(CATALOGUE_ARG_POINTS, value); }
        }

        /// <summary>
        /// True if requesting only unlimited library, false otherwise
        /// </summary>
        public bool OnlyUnlimited
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_UNLIMITED); }
            set { SetQueryArg(CATALOGUE_ARG_UNLIMITED, value); }
        }

        /// <summary>
        /// The flag is kept under its own argument key, apart from OnlyUnlimited.
        /// </summary>
        public bool ForceStandardPurchase
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_FORCE_STANDARD_PURCHASE); }
            set { SetQueryArg(CATALOGUE_ARG_FORCE_STANDARD_PURCHASE, value); }
        }

        /// <summary>
        /// The flag is stored as a bool under CATALOGUE_ARG_CHARGE_UNLIMITED_PAYMENT.
        /// </summary>
        public bool ChargeFromUnlimitedPaymentMethod
        {
            get { return GetQueryArg<bool>(CATALOGUE_ARG_CHARGE_UNLIMITED_PAYMENT); }
            set { SetQueryArg(CATALOGUE_ARG_CHARGE_UNLIMITED_PAYMENT, value); }
        }
    }
}
