namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Represents a possibly unsuccessful result, or a successful result with a return value
	/// </summary>
	public class ProtocolResult<T> : ProtocolResult
	{
		/// <summary>
		/// Gets the value returned by the method. This value is <c>null</c> if <see cref="ProtocolResult.IsError" /> is <c>true</c>
		/// </summary>
		public T Result { get; protected set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolResult{T}"/> class.
		/// </summary>
		public ProtocolResult(T result)
		{
			Result = result;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolResult{T}"/> class.
		/// </summary>
		public ProtocolResult(System.Exception ex, string message)
			: base(ex, message)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolResult{T}"/> class.
		/// </summary>
		public ProtocolResult(System.Exception ex)
			: base(ex)
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtocolResult{T}"/> class.
		/// </summary>
		public ProtocolResult(ProtocolResult other)
			: base(other)
		{

		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Error results show the localized message; successful ones show the value, or NULL.
			return string.Format("[ProtocolResult({0}): {1}]", IsError ? "ERROR" : "SUCCESS", IsError ? ErrorMessage : Result != null ? Result.ToString() : "NULL");
		}
	}
}
