/*
 * Exception with a fixed message for a failed audio position decode; the wrapped cause is
 * required, and a null cause throws ArgumentNullException.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class DecodeAudioPositionException : Exception
    {
        public DecodeAudioPositionException(Exception exception) : base(
            "Cannot decode audio position",
            exception
        )
        {
            if (exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
        }
    }
}
