/*
 * Tests whether a readable, seekable stream starts with OptimizedMetaFile's signature, reading in
 * a loop because Read may return fewer bytes than asked. Afterwards the stream is set to position
 * 0 whatever its starting position, even when reading throws.
 */
using System;
using System.IO;
using System.Linq;

namespace Ralmetra.Core.Audio
{
	public static class StreamExt
	{
		public static bool ContainsOptimizedMeta(this Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			if (!stream.CanRead)
				throw new ArgumentOutOfRangeException("CanRead", stream.CanRead, "stream must be readable");

			if (!stream.CanSeek)
				throw new ArgumentOutOfRangeException("CanSeek", stream.CanSeek, "stream must be seekable");

			try
			{
				var bytes = new byte[OptimizedMetaFile.StartSeq.Length];
				int readTotal = 0;

				while (readTotal < bytes.Length)
				{
					var read = stream.Read(bytes, readTotal, bytes.Length - readTotal);

					if (read <= 0)
						break;

					readTotal += read;
				}

				return OptimizedMetaFile.StartSeq.SequenceEqual(bytes);
			}
			finally
			{
				try
				{
					// A failure to rewind is swallowed so that it cannot replace the result or the
					// original exception.
					stream.Position = 0;
				}
				catch
				{
				}
			}
		}
	}
}
