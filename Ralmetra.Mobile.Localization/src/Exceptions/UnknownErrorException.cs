/*
 * Wraps an unidentified failure for reporting. The base constructor runs first, then a blank
 * message or a null inner exception throws ArgumentNullException.
 */
namespace Ralmetra.Mobile.Localization.Exceptions;

using System;

public class UnknownErrorException : Exception
{
    public UnknownErrorException(string message, Exception innerException)
        : base(message, innerException)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            throw new ArgumentNullException("message");
        }

        if (innerException == null)
        {
            throw new ArgumentNullException("innerException");
        }
    }
}
