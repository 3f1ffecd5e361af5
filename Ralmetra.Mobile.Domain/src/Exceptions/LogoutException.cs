/*
 * Wraps the error from a failed logout under a fixed message, keeping it as the inner exception.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class LogoutException : Exception
    {
        public LogoutException(Exception e) : base(
            "Logout finished with error",
            e
        )
        {
        }
    }
}
