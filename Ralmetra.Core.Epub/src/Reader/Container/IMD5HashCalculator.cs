namespace Ralmetra.Core.Epub.Reader.Container
{
	/// <summary>
	/// OS-specific object computing MD5 hash
	/// </summary>
	public interface IMD5HashCalculator
	{
		/// <summary>
		/// Gets the computed hash value as a string
		/// </summary>
		/// <returns>Hash of the given string</returns>
		/// <param name="s">String value to be computoe hash from</param>
		string GetHashString (string s);
	}
}
