/*
 * Builds a ReadLocation from an .mbp file on the device. The whole file is loaded into memory, and
 * one integer at a fixed offset becomes its reading position.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.UsbCommon.Mbp
{
	internal static class MbpProcessor
	{
		public static async Task<ReadLocation> ProcessMetaAsync(IUsbDevice usbDevice, string mobiFilePath, string mbpFilePath)
		{
			if (usbDevice == null)
			{
				throw new ArgumentNullException(nameof(usbDevice));
			}

			if (string.IsNullOrWhiteSpace(mobiFilePath))
			{
				throw new ArgumentNullException(nameof(mobiFilePath));
			}

			if (string.IsNullOrWhiteSpace(mbpFilePath))
			{
				throw new ArgumentNullException(nameof(mbpFilePath));
			}

			var result = new ReadLocation
			{
				EbookFileName = mobiFilePath,
				MetaFileName = mbpFilePath
			};

			byte[] data;

			using (var stream = usbDevice.OpenFile(mbpFilePath))
			{
				// An empty file returns a location that holds only the two file names, so both
				// reading points stay 0.
				if (stream.Length == 0)
				{
					return result;
				}
				// The buffer is sized exactly by the int cast. Copying the whole stream first lets
				// the fixed offsets below be indexed directly in the array.
				using (var tempBuf = new MemoryStream((int)stream.Length))
				{
					await stream.CopyToAsync(tempBuf);
					data = tempBuf.ToArray();
				}
			}

			// Based on binary data pattern in .mbp: the read point is stored in bytes [212..215] [BIG endian]
			int point = BitConverter.ToInt32(new[] { data[212], data[213], data[214], data[215] }.Reverse().ToArray(), 0);
			// Example: bytes 00 00 01 2C at the offsets are reversed for a little-endian
			// BitConverter and read as 300. That value is stored as both the furthest and the last
			// point.
			result.FurthestReadingPoint = result.LastReadingPoint = point;
			return result;
		}
	}
}
