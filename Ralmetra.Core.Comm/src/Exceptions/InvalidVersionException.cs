/*
 * Reports a version-related protocol failure; callers must set RequestVersion themselves, since no
 * constructor here fills it, and the error code stays zero.
 */
using System;

namespace Ralmetra.Core.Comm.Exceptions
{
    public class InvalidVersionException : ProtocolException
    {
        public int RequestVersion { get; set; }

        public InvalidVersionException()
        {
        }

        public InvalidVersionException(string msg) : base(msg)
        {
        }

        public InvalidVersionException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
