/*
 * Result of a review lookup, which pairs the base status and error message with a review.
 * Newtonsoft.Json uses the private constructor, and the copy constructor wraps a base result with
 * no review.
 */
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Reviews.Models;
using Newtonsoft.Json;

namespace Ralmetra.Core.Api3.Reviews.Results
{
    [DataContract]
    public class GetReviewResult:BaseReviewResult
    {
        [JsonConstructor]
        private GetReviewResult() { }

        public GetReviewResult (ResultStatus status) : base(status) { }

        public GetReviewResult(BaseReviewResult baseReviewResult) : base(baseReviewResult) {  }

        /// <summary>
        /// Books review data
        /// </summary>
        [DataMember(Name = "review")]
        public Review Review { get; set; }
    }
}
