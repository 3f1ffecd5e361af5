using System;
using Ralmetra.Core.Comm.Data.ListItems;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// The document that a download event of IDownloadProgressEventProvider tells about.
	/// </summary>
	public class DocumentDownloadEventArgs : EventArgs
	{
		public DocumentContentType ContentType { get; set; }
		public long Id { get; set; }
		public string Name { get; set; }
		public int Size { get; set; }
		public long Version { get; set; }
	}
}
