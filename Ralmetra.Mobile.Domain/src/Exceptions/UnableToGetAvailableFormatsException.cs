/*
 * Exception that takes its message verbatim from the caller; a null message is rejected with
 * ArgumentNullException after the base constructor has run.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class UnableToGetAvailableFormatsException : Exception
    {
        public UnableToGetAvailableFormatsException(string message) : base(message)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }
        }
    }
}
