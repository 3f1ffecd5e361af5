/*
 * Defines an exception type that passes an optional message and inner exception unchanged to the
 * base Exception.
 */
using System;

namespace Ralmetra.Core.Epub
{
    public class EpubStructureException : Exception
    {
        public EpubStructureException() { }

        public EpubStructureException(string msg) :
            base(msg)
        { }

        public EpubStructureException(string msg, Exception inner) :
            base(msg, inner)
        { }
    }
}
