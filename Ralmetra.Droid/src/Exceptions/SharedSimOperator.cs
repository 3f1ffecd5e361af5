/*
 * Exception built from a caller-supplied message, which must not be null.
 */
using System;

namespace Ralmetra.Droid.Exceptions;

public class SharedSimOperator : Exception
{
    public SharedSimOperator(string message)
        : base(message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }
    }
}
