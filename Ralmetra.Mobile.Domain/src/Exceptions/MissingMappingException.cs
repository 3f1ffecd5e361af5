/*
 * Parameterless exception with a fixed message stating that a mapping is missing.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class MissingMappingException : Exception
    {
        public MissingMappingException() : base("mapping is missing")
        {
        }
    }
}
