/*
 * Maps an exception to a localized user message and returns None for a null or unrecognized
 * exception.
 */
using System;
using Optional;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Droid.Native
{
    public class DroidErrorTranslator : INativeErrorTranslator
    {
        public Option<string> Translate(Exception exception)
        {
            if (exception is null) return Option.None<string>();

            if (exception is Javax.Net.Ssl.SSLException || exception is Java.Net.SocketException)
                return StringResources.err_network.Some();

            // A timeout is recognized when it is the exception itself or its first or second inner
            // exception. Deeper nesting yields None.
            if (exception is Java.Net.SocketTimeoutException
                || exception.InnerException is Java.Net.SocketTimeoutException
                || exception.InnerException?.InnerException is Java.Net.SocketTimeoutException)
                return StringResources.protocol_connection_timeout.Some();

            return Option.None<string>();
        }
    }
}
