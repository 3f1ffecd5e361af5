namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// The catalogue items linked with one item (a version of it), as a search page.
    /// </summary>
    public class LinkedItemsRequest : SearchRequest
    {
        public const string LINKED_PATH = "linked/";

        public LinkedItemsRequest(string host)
            : base(host, CatalogRootUrl + LINKED_PATH)
        {
        }

        public long ItemId
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_ID); }
            set { SetQueryArg(CATALOGUE_ARG_ID, value); }
        }

        public long Version
        {
            get { return GetQueryArg<long>(CATALOGUE_ARG_VERSION); }
            set { SetQueryArg(CATALOGUE_ARG_VERSION, value); }
        }
    }
}
