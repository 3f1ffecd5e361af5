using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Exception thrown when the zip container is not a valid ebook container
    /// </summary>
    public class InvalidEpubException : EpubContainerException
    {
        /// <summary>
        /// Creates an exception with the default message
        /// This will be "Epub file is not valid"
        /// </summary>
        /// <param name="reason">the exception which caused this exception</param>
        public InvalidEpubException(Exception reason)
            : base("Epub file is not valid", reason)
        {
        }

        /// <summary>
        /// Creates an exception with a custom message and inner
        /// </summary>
        /// <param name="msg">message showing cause of exception</param>
        /// <param name="reason">the exception which caused this exception</param>
        public InvalidEpubException(string msg, Exception reason)
            : base(msg, reason)
        {
        }
    }
}
