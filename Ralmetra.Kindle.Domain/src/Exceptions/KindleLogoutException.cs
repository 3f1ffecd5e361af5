/*
 * Wraps a failure raised during logout, keeping the original exception as the inner cause.
 */
namespace Ralmetra.Kindle.Domain.Exceptions;

public class KindleLogoutException : Exception
{
    public KindleLogoutException(Exception e)
        : base("Kindle logout finished with error", e)
    {
    }
}
