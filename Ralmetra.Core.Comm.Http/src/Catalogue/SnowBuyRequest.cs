/*
 * Adds a promo code to a purchase request sent to "snow-download/".
 */
using System;

namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class SnowBuyRequest : BuyRequest
    {
        /// <summary>
        /// Uses BuyRequest's protected constructor, so it inherits POST and the purchase arguments.
        /// </summary>
        public SnowBuyRequest(string host)
            : base(host, "snow-download/")
        {
        }

        public string PromoCode
        {
            get { return GetQueryArg<String>(CATALOGUE_ARG_PROMO_CODE); }
            set { SetQueryArg(CATALOGUE_ARG_PROMO_CODE, value); }
        }
    }
}
