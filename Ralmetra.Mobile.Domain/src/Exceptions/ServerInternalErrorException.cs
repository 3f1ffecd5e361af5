/*
 * Wraps a server internal error for the given id; the message includes the id, and a null cause
 * throws ArgumentNullException.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class ServerInternalErrorException : Exception
    {
        public ServerInternalErrorException(long id, Exception e) : base(
            $"Server internal error for id {id}",
            e
        )
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
        }
    }
}
