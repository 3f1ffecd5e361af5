/*
 * Converts between long arrays and a packed byte form, eight bytes per value in BitConverter's
 * machine byte order; e.g. two longs pack into 16 bytes and unpack to the same two values. Null or
 * empty input gives an empty array.
 */
using System;

namespace Ralmetra.Core.Comm.Packets
{
	internal static class Utils
	{
		internal static long[] UnpackArray (this byte[] data)
		{
			if (data==null || data.Length == 0) return new long[0];
		
			long[] values = new long[data.Length / 8];

			for (int i = 0; i < data.Length; i += 8)
			{
				values[i / 8] = BitConverter.ToInt64 (data, i);
			}

			return values;
		}

		internal static byte[] PackArray (this long[] data)
		{
			if (data == null || data.Length == 0) return new byte[0];

			byte[] values = new byte[data.Length * 8];
			for (int i = 0; i < data.Length; i++) 
			{
				var bytes = BitConverter.GetBytes(data[i]);
				Array.Copy(bytes, 0, values, i*8, bytes.Length);
			}
			
			return values;
		}
	}
}
