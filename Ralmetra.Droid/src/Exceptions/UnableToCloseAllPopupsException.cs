using System;

namespace Ralmetra.Droid.Exceptions;

/// <summary>
/// Exception thrown when it is unable to close all popups
/// </summary>
public class UnableToCloseAllPopupsException : Exception
{
    /// <summary>
    /// The inner exception is required and a null one throws, so the cause always comes along.
    /// </summary>
    public UnableToCloseAllPopupsException(Exception exception)
        : base("unable to close all popups", exception)
    {
        if (exception == null)
        {
            throw new ArgumentNullException(nameof(exception));
        }
    }
}
