namespace Ralmetra.Mobile.Sync.Exceptions;

/// <summary>
/// Reported when the server did not delete the user's account: the status it gave, or the failure
/// of the request.
/// </summary>
public class DeleteAccountException : Exception
{
    public DeleteAccountException(string message) : base(message)
    {
    }

    public DeleteAccountException(Exception innerException) : base(innerException.Message, innerException)
    {
    }
}
