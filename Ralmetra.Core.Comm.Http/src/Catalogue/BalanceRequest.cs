/*
 * POSTs to the catalogue root plus DOWNLOAD_PATH_POST and keeps the login and password validation
 * of AbstractDownloadRequest.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class BalanceRequest : AbstractDownloadRequest
    {
        public BalanceRequest(string host) :
            base(host, DOWNLOAD_PATH_POST)
        {
            Method = HttpMethod.POST;
            SendParamsAsPostBody = true;
        }
    }
}
