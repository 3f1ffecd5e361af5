/*
 * Serializable result holding a status and an optional error message. Status is set only by
 * constructors. The copy constructor lets typed results carry over a base result's status and
 * message.
 */
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Reviews.Results
{
    [DataContract]
    public class BaseReviewResult
    {
        protected BaseReviewResult() { }

        public BaseReviewResult(ResultStatus status)
        {
            Status = status;
        } 

        public BaseReviewResult(BaseReviewResult result)
        {
            Status = result.Status;
            ErrorMessage = result.ErrorMessage;
        }

        [DataMember(Name = "status")]
        public ResultStatus Status { get; private set; }

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
