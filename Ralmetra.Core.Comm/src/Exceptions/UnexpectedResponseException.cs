namespace Ralmetra.Core.Comm.Exceptions
{
	/// <summary>
	/// Represents a state where unexpected response is returned by server
	/// </summary>
    public class UnexpectedResponseException : ProtocolException
	{
        /// <summary>
        /// The int overload passes a server error code through to ProtocolException.
        /// </summary>
        public UnexpectedResponseException() : base() { }
        public UnexpectedResponseException(string msg) : base(msg) { }
        public UnexpectedResponseException(int err) : base(err) { }


	}
}
