/*
 * Plain exception that carries only a message; its constructor is internal.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class PersistentCacheException : Exception
    {
        internal PersistentCacheException(String msg)
            : base(msg)
        {
            // nothing
        }
    }
}
