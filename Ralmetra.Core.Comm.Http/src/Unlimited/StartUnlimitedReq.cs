namespace Ralmetra.Core.Comm.Http.Unlimited
{
    /// <summary>
    /// Starts a subscription: the trial period and the period that follows it.
    /// </summary>
    public abstract class StartUnlimitedReq : UnlimitedPostReq
    {
        public const string ARG_TRIAL = "trial";
        public const string ARG_NEXT_PERIOD = "next";

        protected StartUnlimitedReq(string host, string path) : base(host, path)
        {
        }

        public long TrialId
        {
            get { return GetQueryArg<long>(ARG_TRIAL); }
            set { SetQueryArg(ARG_TRIAL, value); }
        }

        public long NextPeriodId
        {
            get { return GetQueryArg<long>(ARG_NEXT_PERIOD); }
            set { SetQueryArg(ARG_NEXT_PERIOD, value); }
        }
    }
}
