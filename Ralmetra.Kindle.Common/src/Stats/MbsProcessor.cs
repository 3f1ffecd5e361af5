/*
 * Extracts the furthest and last reading points from a stats stream by searching its bytes for two
 * fixed signatures. The whole stream is copied into an array. The furthest point is read as a
 * length-prefixed string and the last point as characters up to a 0x3A byte, and Merge pairs them
 * into a ReadLocation. Exceptions are logged and return None, while a null or unreadable stream
 * throws.
 */
using System;
using System.IO;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Exceptions;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Linq;

namespace Ralmetra.Kindle.Common.Stats
{
	public static class MbsProcessor
	{
		/// <summary>
		/// Bytes skipped after each signature before the value data starts.
		/// </summary>
		private const int TrailingZeroBytes = 2;

		private static readonly byte[] FrpSignature = { 03, 102, 112, 114, 03 };
		private static readonly byte[] LrpSignature = { 03, 108, 112, 114, 07, 02, 03 };

		public static Option<ReadLocation> ProcessMeta(long bookId, Stream mbsStream)
		{
			if (mbsStream == null) throw new ArgumentNullException(nameof(mbsStream));
			if (!mbsStream.CanRead) throw new InvalidOperationException($"{nameof(mbsStream)} is not readable");

			try
			{
				// An empty stream has no stats, so None is returned without logging.
				if (mbsStream.Length == 0) return Option.None<ReadLocation>();

				using var memoryStream = new MemoryStream((int)mbsStream.Length);

				mbsStream.CopyTo(memoryStream);

				var content = memoryStream.ToArray();

				// furthest reading point
				var frpValue = from frpIndex in FindFrpStart(content)
					where frpIndex < content.Length
					from value in ExtractString(content, frpIndex + 1, content[frpIndex])
					select value;

				// long.Parse throws on non-digit text, which the catch below turns into None.
				return frpValue.Map(long.Parse)
					.Merge(FindLrpValue(content))
					.Map(readingPoints => new ReadLocation(bookId, readingPoints.Item1, readingPoints.Item2));
			}
			catch (Exception e)
			{
				IoCContainer.Instance.Resolve<ILogService>().LogReport(new ReadLocationException(e),
					"Cannot read stats. " + e.Message);
				return Option.None<ReadLocation>();
			}
		}

		/// <summary>
		/// Maps each byte straight to one char, and returns None when start plus length runs past
		/// the array.
		/// </summary>
		private static Option<string> ExtractString(byte[] data, long start, long length)
		{
			if (start + length > data.Length) return Option.None<string>();

			var val = new char[length];

			for (long i = 0; i < length; i++) val[i] = Convert.ToChar(data[start + i]);

			return new string(val).Some();
		}

		private static Option<int> FindFrpStart(byte[] data)
		{
			// For example, a signature found at index 10 gives 10 + 5 + 2 = 17, the index of the
			// length byte.
			return from fprIndex in FindSubArray(data, FrpSignature)
				select (fprIndex + FrpSignature.Length) + TrailingZeroBytes;
		}

		private static Option<long> FindLrpValue(byte[] data)
		{
			return FindSubArray(data, LrpSignature).Map(lprIndex =>
			{
				// For example, a signature at index 40 gives 40 + 7 + 2 + 1 = 50 as the first
				// value byte.
				var valuesStartIndex = ((lprIndex + LrpSignature.Length) + TrailingZeroBytes) + 1;
				var value = string.Empty;

				for (var i = valuesStartIndex; i < data.Length; i++)
				{
					if (data[i] == 0x3A) break;
					value += Convert.ToChar(data[i]);
				}

				return long.Parse(value);
			});
		}

		/// <summary>
		/// Returns the first index found while scanning forward, or None when the pattern is longer
		/// than the data.
		/// </summary>
		private static Option<int> FindSubArray(byte[] data, System.Collections.Generic.IReadOnlyCollection<byte> pattern)
		{
			if (pattern.Count > data.Length) return Option.None<int>();

			for (var i = 0; i < data.Length - pattern.Count; i++)
				if (new ArraySegment<byte>(data, i, pattern.Count).SequenceEqual(pattern))
					return i.Some();

			return Option.None<int>();
		}
	}
}
