/*
 * Defines a public exception that any caller can catch, but only this assembly can construct,
 * because every constructor is internal.
 */
using System;

namespace Ralmetra.Core.Mobi
{

    public class MobiException : Exception
    {

        internal MobiException() : base()
        {
        }

        internal MobiException(string msg) : base(msg)
        {
        }

        internal MobiException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
