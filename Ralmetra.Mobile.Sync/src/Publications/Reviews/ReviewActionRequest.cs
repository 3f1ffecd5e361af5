/*
 * Describes one queued review action: fetch or store, for a publication remote id. Each action is
 * tagged with a request id used to match its result. Private constructors force creation through
 * Fetch or Store, and the object is immutable once built.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Reviews
{
    public class ReviewActionRequest
    {
        public ReviewAction Kind { get; }

        public long RemoteId { get; }

        public Guid RequestId { get; }

        /// <summary>
        /// For Fetch, ReviewText and ReviewId stay at the default Option, which is None.
        /// </summary>
        public Option<string> ReviewText { get; }

        public Option<Guid> ReviewId { get; }

        private ReviewActionRequest(ReviewAction kind, long remoteId, Guid requestId)
        {
            Kind = kind;
            RemoteId = remoteId;
            RequestId = requestId;
        }

        public static ReviewActionRequest Fetch(long remoteId, Guid requestId)
        {
            return new ReviewActionRequest(ReviewAction.Fetch, remoteId, requestId);
        }

        public static ReviewActionRequest Store(long remoteId, Guid requestId, string reviewText, Option<Guid> reviewId)
        {
            // Null text is rejected, so a Store request always carries Some text.
            if (reviewText == null)
                throw new ArgumentNullException(nameof(reviewText));

            return new ReviewActionRequest(ReviewAction.Store, remoteId, requestId, reviewText, reviewId);
        }

        private ReviewActionRequest(ReviewAction kind, long remoteId, Guid requestId, string reviewText, Option<Guid> reviewId)
            : this(kind, remoteId, requestId)
        {
            // The text was checked above, so SomeNotNull always yields Some here.
            ReviewText = reviewText.SomeNotNull();
            ReviewId = reviewId;
        }
    }
}
