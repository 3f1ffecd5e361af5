using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Extends the synchronous contract, so anything implementing it must also provide Search.
    /// </summary>
    public interface IAsyncMultiSearchApi : IMultiSearchApi
    {
        /// <summary>
        /// Asynchronously invokes <seealso cref="IMultiSearchApi.Search"/>
        /// </summary>
        Task<SearchResult> SearchAsync(SearchRequest request);
    }
}
