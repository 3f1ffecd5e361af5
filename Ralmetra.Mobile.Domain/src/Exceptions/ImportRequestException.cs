/*
 * Wraps the cause of a failed import request under a fixed message, without a null check.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class ImportRequestException : Exception
    {
        public ImportRequestException(Exception e) : base(
            "import request failed",
            e
        )
        {
        }
    }
}
