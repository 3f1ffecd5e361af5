using System;
using Ralmetra.Core.Api3.Reviews.Models;

namespace Ralmetra.Core.Api3.Reviews.Requests
{
    public class CreateOrUpdateReviewRequest 
    {
        /// <summary>
        /// For new record set it to null
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Long, matching the bookId taken by GetReview.
        /// </summary>
        public long BookId { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Possible values: 1 - 5
        /// </summary>
        public short Rate { get; set; }
    }
}
