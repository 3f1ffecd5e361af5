/*
 * Builds a ReadLocation from an .mbs file on the device. The file is loaded into memory and
 * scanned for two byte markers. The furthest point is a length-prefixed run of character bytes
 * after the first marker. The last point is the bytes after the second marker, up to a colon. Both
 * are turned into numbers with long.Parse, so non-digit text throws a FormatException to the
 * caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.UsbCommon.Mbs
{
	internal static class MbsProcessor
	{
		public static async Task<ReadLocation> ProcessMetaAsync(IUsbDevice usbDevice, string mobiFilePath, string mbsFilePath)
		{
			if (usbDevice == null)
			{
				throw new ArgumentNullException(nameof(usbDevice));
			}

			if (string.IsNullOrWhiteSpace(mobiFilePath))
			{
				throw new ArgumentNullException(nameof(mobiFilePath));
			}

			if (string.IsNullOrWhiteSpace(mbsFilePath))
			{
				throw new ArgumentNullException(nameof(mbsFilePath));
			}

			var result = new ReadLocation
			{
				EbookFileName = mobiFilePath,
				MetaFileName = mbsFilePath
			};

			byte[] data;

			using (var stream = usbDevice.OpenFile(mbsFilePath))
			{
				// An empty file returns a location with only the file names set, and both points
				// left at 0.
				if (stream.Length == 0)
				{
					return result;
				}
				using (var tempBuf = new MemoryStream((int)stream.Length))
				{
					await stream.CopyToAsync(tempBuf);
					data = tempBuf.ToArray();
				}
			}

			long fprStart = FindFprStart(data);
			// The byte at fprStart is a count of the bytes that follow. Example: a count of 3
			// followed by the digits 4, 5, 6 gives "456", which parses to 456.
			string furthestReadingPoint = ExtractString(data, fprStart + 1, data[fprStart]);
			result.FurthestReadingPoint = long.Parse(furthestReadingPoint);
			result.LastReadingPoint = FindLprValue(data);

			return result;
		}

		private static string ExtractString(byte[] data, long start, long length)
		{
			string Output = "";

			// Each byte becomes the char with the same code, one char per byte.
			for (int i = 0; i < length; ++i)
			{
				Output += Convert.ToChar(data[start + i]);
			}

			return Output;
		}

		private static long FindFprStart(byte[] data)
		{
			// Find <fpr> subArray offset.
			byte[] subArray = { 3, 102, 112, 114, 3 };

			// Skips the marker and then two more bytes, so the result is the index of the length
			// byte.
			return FindSubArray(data, subArray) + subArray.Length + 2;
		}

		private static long FindLprValue(byte[] data)
		{
			// Find <lpr> value.
			byte[] subArray = { 3, 108, 112, 114, 7, 2, 3 };
			// The digits start three bytes past the end of this marker, and their length is not
			// stored.
			long lprStart = FindSubArray(data, subArray) + subArray.Length + 3;
			string lprValueString = "";

			// Bytes are collected until a colon or the end of the data. The text before the colon
			// is the value.
			for (long i = lprStart; i < data.Length; ++i)
			{
				if (data[i] == 58) // 58 is ":" as a max position separator
				{
					break;
				}

				lprValueString += Convert.ToChar(data[i]);
			}

			return long.Parse(lprValueString);
		}

		private static long FindSubArray(byte[] data, byte[] pattern)
		{
			// Scans from the start and returns the first index where every pattern byte matches,
			// or -1 when no match is found.
			for (int i = 0; i < data.Length - pattern.Length; i++)
			{
				bool found = true;

				for (int j = 0; j < pattern.Length; j++)
				{
					if (data[i + j] != pattern[j])
					{
						found = false;
						break;
					}
				}

				if (found)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
