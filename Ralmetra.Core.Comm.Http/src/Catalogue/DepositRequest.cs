/*
 * Base for deposit requests that are routed under the old catalogue root.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class DepositRequest : AbstractDownloadRequest
    {
        public const string DEPOSIT_PATH = "deposit/";
        public const string DEPOSIT_ITEMS_PATH = "deposit/items/";

        /// <summary>
        /// Only subclasses can create it, and each supplies its own path.
        /// </summary>
        protected DepositRequest(string host, string path)
            : base(host, path, OLD_CATALOGUE_ROOT_URL)
        {
        }
    }
}
