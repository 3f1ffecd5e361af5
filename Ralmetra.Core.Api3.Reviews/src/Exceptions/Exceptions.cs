/*
 * Declares two exception types that pass a message and an inner exception to the base Exception,
 * so a reached request limit and a request timeout can be caught separately.
 */
using System;

namespace Ralmetra.Core.Api3.Reviews.Exceptions
{
    public class ReviewsApiRequestsLimitReachedException : Exception
    {
        /// <summary>
        /// The wrapped exception becomes InnerException, so the underlying failure stays available
        /// to handlers.
        /// </summary>
        public ReviewsApiRequestsLimitReachedException(string message, Exception ex)
            : base(message, ex)
        {

        }
    }

    public class ReviewsApiRequestTimeoutException : Exception
    {
        public ReviewsApiRequestTimeoutException(string message, Exception ex)
           : base(message, ex)
        {

        }
    }
}
