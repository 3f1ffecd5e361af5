using System;

namespace Ralmetra.Core.Epub
{
	/// <summary>
	/// This class holds the position of selected reading page
	/// within other pages of epub book.
	/// </summary>
	public class EpubPosition
	{
		/// <summary>
		/// Html files historically were refered as "chapters".
		/// This member is the inner index of a spine item from
		/// the list of spine items found in epub's content.opf
		/// specification file.
		/// </summary>
		public short chapterIndex;

		/// <summary>
		/// Position within a single html file.
		/// </summary>
		public int position;

		private const byte ENCODED_POSITION_HEADER = 0xFE;

		public override string ToString()
		{
			return string.Format("chapter={0}, position={1}", chapterIndex, position);
		}

		/// <summary>
		/// BitConverter follows machine byte order, so index 7 holds the most significant byte only
		/// on little-endian machines.
		/// </summary>
		public static bool isPositionEncoded(long val)
		{
			byte[] bytes = BitConverter.GetBytes(val);
			if (bytes.Length != 8)
				return false;
			return bytes[sizeof(long) - 1] == ENCODED_POSITION_HEADER;
		}

		//highest byte (most significant) from encoded val will be set to 0xFE.
		public static long encodeLastPos(short chapter, int pos)
		{
			// Bytes 0-3 hold pos, 5-6 hold chapter, 4 stays zero and 7 holds the header. For
			// chapter 3 and pos 100 the result is 0xFE00030000000064.
			byte[] bytes = new byte[8];
			bytes[7] = ENCODED_POSITION_HEADER;
			bytes[6] = (byte)(chapter >> 8);
			bytes[5] = (byte)(chapter & 0xFF);
			Array.Copy(BitConverter.GetBytes(pos), 0, bytes, 0, 4);
			return BitConverter.ToInt64(bytes, 0);
		}

		public static EpubPosition decodePosition(long pos)
		{
			if (!isPositionEncoded(pos))
				throw new ArgumentException("position is not properly encoded");
			byte[] bytes = BitConverter.GetBytes(pos);
			return new EpubPosition()
			{
				chapterIndex = (short)((bytes[6] << 8) + (bytes[5])),
				position = BitConverter.ToInt32(bytes, 0),
			};
		}
	}
}
