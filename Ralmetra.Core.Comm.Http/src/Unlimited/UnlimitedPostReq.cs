/*
 * Shared base for unlimited-subscription requests that are posted. The constructor sets POST and
 * SendParamsAsPostBody, and UserName and Password hold the credentials as arguments under ARG_USER
 * and ARG_PASS.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public abstract class UnlimitedPostReq : AbstractUnlimitedRequest
    {
        protected UnlimitedPostReq(string host, string url) :
            base(host, url)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }

        public string UserName
        {
            get { return GetQueryArg<string>(ARG_USER); }
            set { SetQueryArg(ARG_USER, value); }
        }

        public string Password
        {
            get { return GetQueryArg<string>(ARG_PASS); }
            set { SetQueryArg(ARG_PASS, value); }
        }
    }
}
