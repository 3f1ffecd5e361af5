using System;

namespace Ralmetra.Core.MobiSlim.Exceptions
{
    /// <summary>
    /// Thrown when a file is not a MOBI book or lacks a part that is read or written.
    /// </summary>
    public class SlimMobiException : Exception
    {
        public SlimMobiException(string message) : base(message)
        {
        }
    }
}
