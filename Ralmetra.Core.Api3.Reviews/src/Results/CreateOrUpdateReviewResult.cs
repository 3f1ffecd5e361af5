/*
 * Result of a create or update call, which adds a review to the base status. Newtonsoft.Json uses
 * the private constructor, and Review stays null unless it is assigned.
 */
using Ralmetra.Core.Api3.Reviews.Models;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Reviews.Results
{
    [DataContract]
    public class CreateOrUpdateReviewResult:BaseReviewResult
    {
        [JsonConstructor]
        private CreateOrUpdateReviewResult () { }

        public CreateOrUpdateReviewResult (ResultStatus status):base(status) { }

        public CreateOrUpdateReviewResult(BaseReviewResult result) : base(result) {  }

        [DataMember(Name = "review")]
        public Review Review { get; set; }
    }
}
