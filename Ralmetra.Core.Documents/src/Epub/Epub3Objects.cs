/*
 * Defines the page-size constants and packs a reading position into one 64-bit number: a chapter
 * index plus a byte offset within the chapter, with a top byte that marks the number as encoded.
 * ToLong builds the number and the Int64 constructor takes it apart, rejecting values without the
 * marker or with a negative index or offset.
 */
namespace Ralmetra.Core.Documents.Epub {
    using Ralmetra.Core.Documents.Epub;
    using System;
	
    public static class EPubConst {
        public const int DefaultBytesPerPage = 1000;
        public const int DispBytesPerPage = 400;
        /// <summary>
        /// This is mutable, and SpineEntry divides an entry's size by it to estimate the page
        /// count.
        /// </summary>
        public static int BytesPerPage = DefaultBytesPerPage;
    }
    
    /// <summary>
    /// Position encoded using following schema:
    /// byte1..byte4 = position within chapter (lowest byte first)
    /// byte5 = 0
    /// byte6 = 1st byte of chapter index (lowest byte)
    /// byte7 = 2nd byte of chapter index (highest byte)
    /// byte8 = 0xFE - this is the indication 
    /// </summary>
    public class EpubPosition {
        const byte ENCODED_POSITION_HEADER=0xFE;
        public short ChapterIndex { get; set; }
        public Int32 ChapterOffset { get; set; }
        public EpubPosition() { }

        public EpubPosition(Int64 encoded) {
            if (!isPositionEncoded(encoded))
                throw new ArgumentException("given number is not properly encoded epub position");
            var bytes = BitConverter.GetBytes(encoded);

            ChapterIndex = (Int16)((bytes[6] << 8) + bytes[5]);
            ChapterOffset = BitConverter.ToInt32(bytes,0);
            if (ChapterIndex < 0)
                throw new InvalidOperationException("negative index");
            // ToInt32 over the low four bytes goes negative when the top bit of the fourth byte is
            // set, and such a value is refused here.
            if (ChapterOffset < 0)
                throw new InvalidOperationException("negative offset");
        }

        public Int64 ToLong() {
            return encodeLastPos(ChapterIndex, ChapterOffset);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}",ChapterIndex,ChapterOffset);
        }

        bool isPositionEncoded(Int64 val) {
            var bytes = BitConverter.GetBytes(val);
            if (bytes.Length != 8)    // better safe than sorry
                return false;
            return bytes[7] == ENCODED_POSITION_HEADER;
        }

        /// <summary>
        /// Example with a little-endian BitConverter: chapter 3, offset 1500 gives the bytes DC 05
        /// 00 00 00 03 00 FE, and the constructor reads these back as 3:1500.
        /// </summary>
        Int64 encodeLastPos(Int16 chapter, Int32 pos) {
            var header = new byte[8];
            header[7] = ENCODED_POSITION_HEADER;
            header[6] = (byte)(chapter >> 8);
            header[5] = (byte)(chapter&0xff);
            Array.Copy(BitConverter.GetBytes(pos), 0, header, 0, 4);        
            return BitConverter.ToInt64(header, 0);
        }
    }
}
