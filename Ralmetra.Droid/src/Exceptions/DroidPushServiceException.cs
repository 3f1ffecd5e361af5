/*
 * Wraps a required inner exception under a fixed message and throws ArgumentNullException when it
 * is null.
 */
using System;

namespace Ralmetra.Droid.Exceptions;

public class DroidPushServiceException : Exception
{
    public DroidPushServiceException(Exception e) : base($"Unable to create PushService", e) {
        if (e == null)
        {
            throw new ArgumentNullException(nameof(e));
        }
    }
}
