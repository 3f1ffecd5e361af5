/*
 * Exception whose message includes the audiobook id; it requires a non-null inner exception and
 * throws ArgumentNullException otherwise.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class AudioNotFoundException : Exception
    {
        public AudioNotFoundException(long audiobookId, Exception e) : base(
            $"Missing audio file for audiobook with id :{audiobookId}",
            e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
        }
    }
}
