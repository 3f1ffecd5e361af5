/*
 * Parameterless exception with a fixed message about a remote publication found in the database.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class RemotePublicationFoundException : Exception
    {
        public RemotePublicationFoundException() : base(
            "Remote publication found in database"
        )
        {
        }
    }
}
