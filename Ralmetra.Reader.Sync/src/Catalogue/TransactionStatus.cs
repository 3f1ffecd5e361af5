namespace Ralmetra.Reader.Sync.Catalogue
{
	/// <summary>
	/// Represents synchronization-related operation status
	/// </summary>
	public enum TransactionStatus
	{
		IN_PROGRESS,
		FAILED,
		SUCCESS,
	}
}
