namespace Ralmetra.Core.Comm.Exceptions
{
    /// <summary>
    /// Wyjątek wywoływany gdy upłynął timeout połączeniowy
    /// </summary>
public class CommTimeoutException : ProtocolException
	{
        /// <summary>
        /// Raised when an established connection times out, as opposed to
        /// ConnectionTimeoutException at connect time.
        /// </summary>
        public CommTimeoutException() : base("connection timeout") { }

	}
}
