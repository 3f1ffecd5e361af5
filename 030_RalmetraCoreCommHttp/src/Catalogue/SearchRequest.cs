namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Base of the catalogue calls that list items found under a path.
    /// </summary>
    public class SearchRequest : AbstractCatalogueRequest
    {
        protected SearchRequest(string host, string path) : base(host, path)
        {
        }
    }
}
