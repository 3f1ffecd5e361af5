/*
 * Abstract callbacks for a stream save: start with the current length, counts of bytes written,
 * failure with its exception, end of writing, and commit.
 */
using System;

namespace Ralmetra.Reader.IO
{
	public abstract class StreamSaveProgress
	{
		public abstract bool OnWriteStarted (int currLen);
		public abstract bool OnBytesWritten (int count);
		public abstract void OnWriteFailure (Exception reason);
		public abstract void OnWriteEnded ();
		public abstract void OnSaveCommited ();
	}

}
