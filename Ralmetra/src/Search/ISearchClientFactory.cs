/*
 * Creates a multi-search API client on demand.
 */
using Ralmetra.Core.Api3.Search;

namespace Ralmetra.Search;

public interface ISearchClientFactory
{
    IAsyncMultiSearchApi CreateSearchClient();
}
