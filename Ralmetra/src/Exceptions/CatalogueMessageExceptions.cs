namespace Ralmetra.Exceptions
{
    /// <summary>
    /// A page's script sent a message type the browser screen does not handle (for the error report).
    /// </summary>
    public class BrowserActionUnknownMessageException : Exception
    {
        public BrowserActionUnknownMessageException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A page's script message could not be read or handled (for the error report).
    /// </summary>
    public class JavaScriptMessageReceivedException : Exception
    {
        public JavaScriptMessageReceivedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
