/*
 * Runtime exception built from a message, optionally wrapping an underlying cause.
 */
using System;

namespace Ralmetra.Core.API.Exceptions
{
    public class RalmetraRuntimeException : Exception
    {
        /// <summary>
        /// The wrapped cause is exposed as InnerException.
        /// </summary>
        public RalmetraRuntimeException(string msg, Exception exception) : base(msg, exception)
        {
        }
        public RalmetraRuntimeException(string msg) : base(msg)
        {
        } 
    }
}
