/*
 * Runs a search against the old catalogue's deposit items path.
 */
namespace Ralmetra.Core.Comm.Http.Catalogue
{
    public class DepositItemsRequest : SearchRequest
    {
        public DepositItemsRequest(string host)
            : base(host, OLD_CATALOGUE_ROOT_URL + "deposit/items/")
        {
        }
    }
}
