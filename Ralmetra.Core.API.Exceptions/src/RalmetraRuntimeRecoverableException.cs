/*
 * Subclass of RalmetraRuntimeException, so catch blocks for the base type also receive it; both
 * constructors forward their arguments unchanged.
 */
using System;

namespace Ralmetra.Core.API.Exceptions
{
    public class RalmetraRuntimeRecoverableException : RalmetraRuntimeException
    {
        public RalmetraRuntimeRecoverableException(string msg, Exception exception) : base(msg, exception)
        {
        }
        public RalmetraRuntimeRecoverableException(string msg) : base(msg)
        {
        } 
    }
}
