using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Represents a (possibly unsuccessful) result of a service protocol method call. Returned by all service methods instead of throwing an exception.
	/// </summary>
	public class ProtocolResult
	{
		/// <summary>
		/// If not <c>null</c>, indicates that the method call was unsuccessful. Instead, the exception is returned and is accessible with this property. Use <see cref="ErrorMessage" /> to get localized short description of the error.
		/// </summary>
		public System.Exception Exception { get; protected set; }
		/// <summary>
		/// Convenient alias for exception cast to ProtocolException (<c>null</c> if not a ProtocolException), for easy access to Http and API status codes.
		/// </summary>
		public ProtocolException ProtocolException { get { return Exception as ProtocolException; } }
		/// <summary>
		/// Localized short version of the error. Use in dialog titles or as short error description.
		/// </summary>
		public string ErrorMessage { get; protected set; }
		/// <summary>
		/// Convenient alias, a synonym to testing if Exception is not null.
		/// </summary>
		/// <value>
		///   <c>true</c> if this result is error; otherwise, <c>false</c>.
		/// </value>
		public bool IsError { get { return Exception != null; } }

		/// <summary>
		/// Creates an empty (success) result.
		/// </summary>
		public ProtocolResult() { }
		/// <summary>
		/// Creates an result (an error) with a custom error message.
		/// </summary>
		public ProtocolResult(System.Exception ex, string message)
		{
			Exception = ex;
			ErrorMessage = message;
		}
		/// <summary>
		/// Creates an result (an error) with the error message automatically resolved from the exception.
		/// </summary>
		public ProtocolResult(System.Exception ex)
		{
			Exception = ex;
			// The message is resolved from the exception through the localization service, so that
			// service must be registered before any error result is built.
			ErrorMessage = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(ex);
		}
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">The other.</param>
		public ProtocolResult(ProtocolResult other)
		{
			// Copies both the exception and message, so the error and its text pass unchanged into
			// a result of another type.
			Exception = other.Exception;
			ErrorMessage = other.ErrorMessage;
		}
	}
}
