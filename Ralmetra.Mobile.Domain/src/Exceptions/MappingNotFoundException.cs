/*
 * Exception for an audiobook id with no mapping found; it keeps the cause as the inner exception
 * and rejects a null cause with ArgumentNullException.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class MappingNotFoundException : Exception
    {
        public MappingNotFoundException(long audiobookId, Exception e) : base(
            $"Mapping not found for audiobook with id :{audiobookId}",
            e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
        }
    }
}
