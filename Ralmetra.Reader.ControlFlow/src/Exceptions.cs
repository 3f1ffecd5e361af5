/*
 * Defines two exception types that only pass a message, and optionally an inner exception, to
 * System.Exception.
 */
namespace Ralmetra.Reader.ControlFlow
{
	public class ApplicationError : System.Exception
	{
		public ApplicationError (string msg) : base (msg)
		{

		}

		public ApplicationError (string msg, System.Exception inner) : base (msg, inner)
		{

		}
	}

	/// <summary>
	/// Not a subclass of ApplicationError, so catching ApplicationError misses it.
	/// </summary>
	public class AbortQueryException : System.Exception
	{
		public AbortQueryException (string msg) : base (msg)
		{
		}

		public AbortQueryException (string msg, System.Exception inner) : base (msg, inner)
		{
		}
	}
}
