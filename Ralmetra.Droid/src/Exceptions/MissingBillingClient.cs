/*
 * Exception carrying the caller's message; a null message throws ArgumentNullException.
 */
using System;

namespace Ralmetra.Droid.Exceptions;

public class MissingBillingClient : Exception
{
    public MissingBillingClient(string message)
        : base(message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
    }
}
