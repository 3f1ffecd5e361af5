namespace Ralmetra.Kindle.Sync.Exceptions;

/// <summary>
/// A downloaded publication file whose text lengths could not be read and stored; the inner
/// exception, where there is one, tells why.
/// </summary>
public class KindleTextLengthUpdateFailedException : Exception
{
    public KindleTextLengthUpdateFailedException()
        : base("Kindle publication text length update failed")
    {
    }

    public KindleTextLengthUpdateFailedException(Exception innerException)
        : base("Kindle publication text length update failed", innerException)
    {
    }
}
