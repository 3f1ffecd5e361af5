using System;

namespace Ralmetra.Droid.Exceptions;

/// <summary>
/// Exception thrown when client tries to create subscription when is not logged in
/// </summary>
public class TryToBuySubscriptionWithoutAccount : Exception
{
    /// <summary>
    /// The message must not be null, or ArgumentNullException is thrown instead.
    /// </summary>
    public TryToBuySubscriptionWithoutAccount(string message) : base(message) {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
    }
}
