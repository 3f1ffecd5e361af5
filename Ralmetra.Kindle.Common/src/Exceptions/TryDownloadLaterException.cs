using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>The server is still preparing the book; the download is tried again later. The cause is the inner exception.</summary>
    public class TryDownloadLaterException : Exception
    {
        public TryDownloadLaterException(Exception innerException)
            : base("The book is not ready to download yet", innerException)
        {
        }
    }
}
