/*
 * Reads one reading position from a stats stream as a four-byte integer at a fixed offset and
 * returns it as both the furthest and the last reading point. Null, unreadable or too-short
 * streams throw to the caller, while any failure during the read itself is logged as a
 * ReadLocationException and yields None.
 */
using System;
using System.IO;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Common.Stats
{
	public static class MbpProcessor
	{
		// lrp reading location starts at offset 212
		private const int LprStartIndex = 212;
		private const int LprBytesCount = 4;

		public static Option<ReadLocation> ProcessMeta(long bookId, Stream msbStream)
		{
			if (msbStream == null) throw new ArgumentNullException(nameof(msbStream));
			if (!msbStream.CanRead) throw new InvalidOperationException($"{nameof(msbStream)} is not readable");
			// The stream must hold at least 216 bytes, the offset plus four, to contain the value.
			if (msbStream.Length < LprStartIndex + LprBytesCount)
			{
				throw new InvalidOperationException(
					$"{nameof(msbStream)} length ({msbStream.Length}) is less than expected ({LprStartIndex + LprBytesCount})");
			}

			try
			{
				var lpr = new byte[LprBytesCount];
				msbStream.Seek(LprStartIndex, SeekOrigin.Begin);

				if (msbStream.Read(lpr, 0, LprBytesCount) != LprBytesCount)
				{
					throw new InvalidOperationException("Stream returned less lpr bytes than expected");
				}

				// Reversing the bytes before BitConverter reads them big-endian on a little-endian
				// platform, so bytes 00 00 01 2C become 300.
				var decoded = BitConverter.ToInt32(lpr.Reverse().ToArray(), 0);

				return new ReadLocation(bookId, decoded, decoded).Some();
			}
			catch (Exception e)
			{
				IoCContainer.Instance.Resolve<Core.Utils.Client.Log.ILogService>().LogReport(new ReadLocationException(
					e), "Cannot read stats. " + e.Message);
				return Option.None<ReadLocation>();
			}
		}
	}
}
