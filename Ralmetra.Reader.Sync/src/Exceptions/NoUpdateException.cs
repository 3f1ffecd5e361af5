using System;

namespace Ralmetra.Reader.Sync.Exceptions
{
    /// <summary>
    /// The server has no newer version of the named document.
    /// </summary>
    public class NoUpdateException : Exception
    {
        public NoUpdateException(string name) : base("no update for " + name)
        {
        }
    }
}
