using System;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Different search options for textual metadata.
    /// </summary>
    [Flags]
    public enum SearchMatch
    {
        /// <summary>
        /// Finds exact match.
        /// </summary>
        EXACT = 1 << 1,

        /// <summary>
        /// Finds match ending with a string.
        /// </summary>
        SUFFIX = 1 << 2,

        /// <summary>
        /// Finds match starting with a string.
        /// </summary>
        PREFIX = 1 << 3,

        /// <summary>
        /// Finds match containing a string.
        /// </summary>
        Contains = PREFIX | SUFFIX
    }
}
