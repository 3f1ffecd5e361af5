/*
 * Exception for failed server-side user creation; it prefixes a fixed text, and null or empty
 * detail throws ArgumentException instead.
 */
namespace Ralmetra.Mobile.UITests.Common.Exceptions;

public class UserCreateException : Exception
{
    public UserCreateException(string message) : base("Cannot create user on server. " + message)
    {
        if (string.IsNullOrEmpty(message))
        {
            throw new ArgumentException("Value cannot be null or empty.", nameof(message));
        }
    }
}
