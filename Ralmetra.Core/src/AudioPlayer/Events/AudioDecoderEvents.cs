/*
 * Defines an event that carries the exception from a failed stream decryption. The constructor is
 * private, so Publish is the only way to build and send one through EventsHub.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Core.AudioPlayer.Events;

public static class AudioDecoderEvents
{
    public class UnableToDecryptStream
    {
        private UnableToDecryptStream(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public static void Publish(Exception exception)
        {
            // A null exception is rejected before any event reaches the hub.
            if (exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            EventsHub.Publish(new UnableToDecryptStream(exception));
        }
    }
}
