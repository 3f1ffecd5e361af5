namespace Ralmetra.Core.Comm.Http.Catalogue
{
    /// <summary>
    /// Base of the catalogue calls whose answers list items with images.
    /// </summary>
    public abstract class AbstractImageRequest : AbstractCatalogueRequest
    {
        protected AbstractImageRequest(string host, string path) : base(host, path)
        {
        }
    }
}
