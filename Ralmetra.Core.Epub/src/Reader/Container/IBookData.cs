using System;
using Ionic.Zip;
using System.IO;


namespace Ralmetra.Core.Epub.Reader.Container
{
	/// <summary>
	/// Unit of data managed by StructureData. Has to be implemented in OS specific
	/// code.
	/// </summary>
	public interface IBookData
	{
		/// <summary>
		/// Opens the zip.
		/// </summary>
		/// <returns>The zip.</returns>

		ZipFile OpenZip ();

		/// <summary>
		/// Gets the file name.
		/// </summary>
		/// <value>The filename.</value>
		string FileName { get; }

		/// <summary>
		/// Gets the version determining if this this book data is the same as another one.
		/// Version is incremented on each load and modification.
		/// </summary>
		/// <value>The version.</value>
		long Version { get; }

		/// <summary>
		/// Opens a readable stream on this data or <c>null</c> if there is no data.
		/// </summary>
		/// <param name="path">Path.</param>
		Stream OpenReadStream (string path);

		/// <summary>
		/// Opens a writable stream on this data. Implementation details are OS specific.
		/// </summary>
		/// <param name="path">Path.</param>
		Stream OpenWriteStream (string path);

		/// <summary>
		/// Gets the absolute path to a file located in this data directory.
		/// </summary>
		/// <returns>The path to file in same dir.</returns>
		/// <param name="fileName">File name.</param>
		string GetPathToFileInSameDir (string fileName);
	}
}
