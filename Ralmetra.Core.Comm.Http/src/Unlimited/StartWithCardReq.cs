/*
 * Starts an unlimited subscription by card at "unlimited/start/card/". It puts the card code,
 * number, expiry month and year, and owner into query arguments, on top of whatever
 * StartUnlimitedReq carries.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public sealed class StartWithCardReq : StartUnlimitedReq
    {
        public StartWithCardReq(string host) :
            base(host, "unlimited/start/card/")
        {
        }

        public string CardCode
        {
            get { return GetQueryArg<string>(ARG_CARD_CODE); }
            set { SetQueryArg(ARG_CARD_CODE, value); }
        }

        public string CardNumber
        {
            get { return GetQueryArg<string>(ARG_CARD_NUMBER); }
            set { SetQueryArg(ARG_CARD_NUMBER, value); }
        }

        /// <summary>
        /// Month and year are ints, so a month written as "07" is stored and read back as 7. No
        /// range check is made here.
        /// </summary>
        public int CardExpirationMonth
        {
            get { return GetQueryArg<int>(ARG_CARD_EXPIRATION_MONTH); }
            set { SetQueryArg(ARG_CARD_EXPIRATION_MONTH, value); }
        }

        public int CardExpirationYear
        {
            get { return GetQueryArg<int>(ARG_CARD_EXPIRATION_YEAR); }
            set { SetQueryArg(ARG_CARD_EXPIRATION_YEAR, value); }
        }

        public string CardOwner
        {
            get { return GetQueryArg<string>(ARG_CARD_OWNER); }
            set { SetQueryArg(ARG_CARD_OWNER, value); }
        }
    }
}
