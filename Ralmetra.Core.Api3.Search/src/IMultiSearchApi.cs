/*
 * Declares a synchronous search call that maps one request to one result.
 */
namespace Ralmetra.Core.Api3.Search
{
    public interface IMultiSearchApi
    {
        SearchResult Search(SearchRequest request);
    }
}
