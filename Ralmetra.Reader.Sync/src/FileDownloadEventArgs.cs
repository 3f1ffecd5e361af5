using System;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// The file of a document that a download event of IDownloadProgressEventProvider tells about.
	/// </summary>
	public class FileDownloadEventArgs : EventArgs
	{
		public string Name { get; set; }
		public int Size { get; set; }
	}
}
