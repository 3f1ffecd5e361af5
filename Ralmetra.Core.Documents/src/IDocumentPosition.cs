namespace Ralmetra.Core.Documents
{
	/// <summary>
	/// A place in a document: the inner file and, as far as known, its byte offset, percent,
	/// fp marker and spine index.
	/// </summary>
	public interface IDocumentPosition
	{
		string InnerFile { get; set; }

		double PercentPos { get; set; }

		long BytePos { get; set; }

		string Fp { get; set; }

		int SpinePosition { get; set; }
	}
}
