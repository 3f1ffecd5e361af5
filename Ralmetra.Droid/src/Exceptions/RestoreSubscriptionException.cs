using System;

namespace Ralmetra.Droid.Exceptions;

/// <summary>
/// Reported when restoring a Google Play subscription fails; the failure is the inner exception.
/// </summary>
public class RestoreSubscriptionException : Exception
{
    public RestoreSubscriptionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
