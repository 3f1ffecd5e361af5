using System;

namespace Ralmetra.Droid.Exceptions;

/// <summary>
/// Throw when fragment could not be found
/// </summary>
public class FragmentNotFound : Exception
{
    /// <summary>
    /// A null cause is rejected, so every instance carries the underlying error.
    /// </summary>
    public FragmentNotFound(Exception exception)
        : base("fragment not found", exception)
    {
        if (exception == null)
        {
            throw new ArgumentNullException(nameof(exception));
        }
    }
}
