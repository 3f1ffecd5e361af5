using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Represents exception throwns when specified Container is invalid 
    /// </summary>
    public class EpubContainerException : Exception
    {
        /// <summary>
        /// Creates new <see cref="EpubContainerException"/> with no message
        /// </summary>
        internal EpubContainerException()
        {

        }

        /// <summary>
        /// Creates new <see cref="EpubContainerException"/> with specified message
        /// </summary>
        /// <param name="msg"></param>
        internal EpubContainerException(string msg)
            : base(msg)
        {

        }

        /// <summary>
        /// Creates new <see cref="EpubContainerException"/> with specified exception
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="inner"></param>
        internal EpubContainerException(string msg, Exception inner)
            : base(msg, inner)
        {

        }
    }
}
