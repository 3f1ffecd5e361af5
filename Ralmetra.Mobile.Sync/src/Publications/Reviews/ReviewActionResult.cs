/*
 * Carries the outcome of a review action back to listeners. It pairs the original request with
 * either a review or an error. The factories require a request, and an error always has a backend
 * message, optionally with an exception. Success results never carry an error, and error results
 * never carry a review.
 */
using System;
using Ralmetra.Core.Api3.Reviews.Models;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    public class ReviewActionResult
    {
        public ReviewActionRequest Request { get; }

        public Option<Review> Review { get; }

        public Option<Exception> Exception { get; }

        public Option<string> BackendMessage { get; }

        /// <summary>
        /// A result is successful only when Exception and BackendMessage are both None; Map turns a
        /// Some into false. Example: an Error with a message but no exception has BackendMessage
        /// Some, so this is false.
        /// </summary>
        public bool IsSuccess =>
            Exception.Map(_ => false).ValueOr(true) &&
            BackendMessage.Map(_ => false).ValueOr(true);

        private ReviewActionResult(ReviewActionRequest request, Option<Review> review, Option<Exception> exception, Option<string> backendMessage)
        {
            Request = request;
            Review = review;
            Exception = exception;
            BackendMessage = backendMessage;
        }

        private ReviewActionResult(ReviewActionRequest request, Option<Review> review)
            : this(request, review, Option.None<Exception>(), Option.None<string>())
        {
        }

        /// <summary>
        /// The review may be None, for example when a fetch finds no review.
        /// </summary>
        public static ReviewActionResult Success(
            ReviewActionRequest actionRequest,
            Option<Review> resultReview)
        {
            if (actionRequest == null)
                throw new ArgumentNullException(nameof(actionRequest));

            return new ReviewActionResult(actionRequest, resultReview);
        }

        public static ReviewActionResult Error(ReviewActionRequest actionRequest, string backendMessage, Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            // A null exception is rejected; the two-argument overload covers errors without one.
            return Error(actionRequest, backendMessage, exception.Some());
        }

        public static ReviewActionResult Error(ReviewActionRequest actionRequest, string backendMessage)
        {
            return Error(actionRequest, backendMessage, Option.None<Exception>());
        }

        private static ReviewActionResult Error(ReviewActionRequest actionRequest, string backendMessage, Option<Exception> exception)
        {
            if (actionRequest == null)
                throw new ArgumentNullException(nameof(actionRequest));

            if (backendMessage == null)
                throw new ArgumentNullException(nameof(backendMessage));

            // An error result always has its review forced to None.
            return new ReviewActionResult(actionRequest, Option.None<Review>(), exception, backendMessage.Some());
        }
    }
}
