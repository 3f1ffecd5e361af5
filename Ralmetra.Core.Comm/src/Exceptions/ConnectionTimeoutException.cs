namespace Ralmetra.Core.Comm.Exceptions
{
    /// <summary>
    /// sygnalizuje błąd w trakcie rozpoczęcia połączenia
    /// </summary>
public class ConnectionTimeoutException : ProtocolException
	{
        /// <summary>
        /// Raised on failure while starting a connection; the caller supplies the whole message.
        /// </summary>
        public ConnectionTimeoutException(string msg) : base(msg) { }

	}

}
