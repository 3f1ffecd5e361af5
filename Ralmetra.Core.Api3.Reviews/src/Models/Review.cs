using System;

namespace Ralmetra.Core.Api3.Reviews.Models
{
    /// <summary>
    /// Single book review
    /// </summary>
    public class Review
    {
        public Guid Id { get; }

        /// <summary>
        /// Review text
        /// </summary>
        public string Content { get; }

        /// <summary>
        /// Both values are fixed at construction; there are no setters.
        /// </summary>
        public Review(Guid id,string content)
        {
            Id = id;

            Content = content;
        }
    }
}
