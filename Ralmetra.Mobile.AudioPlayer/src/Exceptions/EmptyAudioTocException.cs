/*
 * Exception type with the three usual constructors, each passing its arguments to Exception, and
 * no members of its own.
 */
using System;

namespace Ralmetra.Mobile.AudioPlayer.Exceptions
{
    public class EmptyAudioTocException : Exception
    {
        public EmptyAudioTocException()
        {
        }

        public EmptyAudioTocException(string message) : base(message)
        {
        }

        public EmptyAudioTocException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
