using System;

namespace Ralmetra.Reader.Sync.Events
{
	/// <summary>
	/// Progress (percent of the books done) of the update of books to their audio versions.
	/// </summary>
	public class AudioUpdateProgressEventArgs : EventArgs
	{
		public int progress;
	}
}
