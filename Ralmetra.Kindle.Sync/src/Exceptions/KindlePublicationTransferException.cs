namespace Ralmetra.Kindle.Sync.Exceptions;

/// <summary>
/// A publication that could not be copied to the Kindle, with the failure as inner exception.
/// </summary>
public class KindlePublicationTransferException : Exception
{
    public KindlePublicationTransferException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
