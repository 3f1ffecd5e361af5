/*
 * Extends the synchronous review interface with Task-returning get, delete and create-or-update
 * methods that use the same request and result types.
 */
using Ralmetra.Core.Api3.Reviews.Results;
using Ralmetra.Core.Api3.Reviews.Requests;
using System;
using System.Threading.Tasks;

namespace Ralmetra.Core.Api3.Reviews.Interfaces
{
    public interface IAsyncReviewApi:IReviewApi
    {
        Task<GetReviewResult> GetReviewAsync(long bookId);

        Task<BaseReviewResult> DeleteReviewAsync(Guid id);

        Task<CreateOrUpdateReviewResult> CreateOrUpdateReviewAsync(CreateOrUpdateReviewRequest request);
    }
}
