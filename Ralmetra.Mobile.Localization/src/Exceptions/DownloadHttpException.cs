using System;

namespace Ralmetra.Mobile.Common.Exceptions
{
    /// <summary>
    /// A file download that the server answered with an HTTP error status.
    /// </summary>
    public class DownloadHttpException : Exception
    {
        public DownloadHttpException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}
