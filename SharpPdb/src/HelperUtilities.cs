/*
 * Converts between big-endian bytes and .NET integers, between unsigned second counts and UTC
 * DateTime values, and between zero-separated bytes and strings. On a little-endian host, the
 * offset-based readers reverse the bytes in place, decode them, then reverse them back in a
 * finally block, so the caller's buffer ends as it began. The writers take BitConverter's
 * host-order array and reverse it before returning or copying it. The plain-array UInt32 and
 * UInt16 readers leave their input reversed. The BinaryReader overloads and ReadUInt16(byte[],
 * int) hand those readers fresh arrays.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SharpPdb
{
    public class HelperUtilities
    {
        #region various helper methods

        [System.CLSCompliant(false)]
        public static DateTime UInt32ToDateTime(uint seconds)
        {
            return UInt32ToDateTime(seconds, false);
        }

        [System.CLSCompliant(false)]
        public static DateTime UInt32ToDateTime(uint seconds, bool useAltDate)
        {
            double doubleSeconds = seconds;
            DateTime result = (useAltDate == false) ? Settings.Default.BasicStartDate : Settings.Default.AltStartDate;
            result = result.AddSeconds(doubleSeconds);
            return result;
        }

        /// <summary>
        /// Always measures from the basic start date, so it inverts only the one-argument
        /// UInt32ToDateTime. Subtract ignores DateTimeKind, so a local time is counted as if it
        /// were UTC. The cast drops fractional seconds, so 90.7 seconds after the start gives 90.
        /// </summary>
        [System.CLSCompliant(false)]
        public static uint DateTimeToUInt32(DateTime value)
        {
            TimeSpan timeSpan = value.Subtract((Settings.Default.BasicStartDate));
            return (uint)timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Reads eight big-endian bytes at index. isLittle is captured before the try, so the
        /// finally reverses back only when the try reversed. If fewer than eight bytes follow
        /// index, Array.Reverse throws before anything changes.
        /// </summary>
        public static long ReadInt64(byte[] byteArray, int index)
        {
            bool isLittle = BitConverter.IsLittleEndian;
            try
            {
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(byteArray, index, 8);
                }
                return BitConverter.ToInt64(byteArray, index);
            }
            finally
            {
                if (isLittle == true)
                    Array.Reverse(byteArray, index, 8);
            }
        }

        /// <summary>
        /// Same pattern over four bytes: 0x00 0x00 0x01 0x02 at index decodes to 258 on any host,
        /// and the array is back in its original order afterwards.
        /// </summary>
        public static int ReadInt32(byte[] byteArray, int index)
        {
            bool isLittle = BitConverter.IsLittleEndian;
            try
            {
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(byteArray, index, 4);
                }

                return BitConverter.ToInt32(byteArray, index);
            }
            finally
            {
                if (isLittle == true)
                    Array.Reverse(byteArray, index, 4);
            }
        }

        /// <summary>
        /// Returns a new four-byte big-endian array, so 258 becomes 0x00 0x00 0x01 0x02.
        /// BitConverter gives host order, so only little-endian hosts need the reverse.
        /// </summary>
        public static byte[] WriteInt32(int value)
        {
            byte[] buf = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf, 0, 4);
            }

            return buf;
        }

        /// <summary>
        /// Copies the four big-endian bytes of value into buf at off. buf needs at least off + 4
        /// bytes, or Array.Copy throws.
        /// </summary>
        public static void WriteInt32(byte[] buf, int off, int value)
        {
            byte[] tmp = WriteInt32(value);
            Array.Copy(tmp, 0, buf, off, tmp.Length);
        }

        [System.CLSCompliant(false)]
        public static void WriteUInt32(byte[] buf, int off, uint value)
        {
            byte[] tmp = WriteUInt32(value);
            Array.Copy(tmp, 0, buf, off, tmp.Length);
        }

        [System.CLSCompliant(false)]
        public static byte[] WriteUInt32(uint value)
        {
            byte[] buf = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf, 0, 4);
            }

            return buf;
        }

        [System.CLSCompliant(false)]
        public static uint ReadUInt32(byte[] byteArray, int index)
        {
            bool isLittle = BitConverter.IsLittleEndian;
            try
            {
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(byteArray, index, 4);
                }
                return BitConverter.ToUInt32(byteArray, index);
            }
            finally
            {
                if (isLittle == true)
                    Array.Reverse(byteArray, index, 4);
            }
        }

        [System.CLSCompliant(false)]
        public static ulong ReadUInt64(byte[] byteArray, int index)
        {
            bool isLittle = BitConverter.IsLittleEndian;
            try
            {
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(byteArray, index, 8);
                }
                return BitConverter.ToUInt64(byteArray, index);
            }
            finally
            {
                if (isLittle == true)
                    Array.Reverse(byteArray, index, 8);
            }
        }

        /// <summary>
        /// Reverses the whole array in place and leaves it that way, so it expects a four-byte
        /// array the caller no longer needs.
        /// </summary>
        [System.CLSCompliant(false)]
        public static uint ReadUInt32(byte[] byteArray)
        {
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(byteArray);
            }
            return BitConverter.ToUInt32(byteArray, 0);
        }

        /// <summary>
        /// At the end of the stream ReadBytes can return fewer than four bytes, and BitConverter
        /// then throws ArgumentException.
        /// </summary>
        [System.CLSCompliant(false)]
        public static uint ReadUInt32(BinaryReader br)
        {
            return ReadUInt32(br.ReadBytes(4));
        }

        /// <summary>
        /// Writes value as two big-endian bytes at offset, so 258 becomes 0x01 0x02.
        /// </summary>
        public static void WriteInt16(byte[] byteArray, int offset, Int16 value)
        {
            byte[] tmp = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp, 0, tmp.Length);
            }

            Array.Copy(tmp, 0, byteArray, offset, tmp.Length);
        }

        [System.CLSCompliant(false)]
        public static void WriteUInt16(byte[] byteArray, int offset, ushort value)
        {
            byte[] tmp = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp, 0, tmp.Length);
            }

            Array.Copy(tmp, 0, byteArray, offset, tmp.Length);
        }

        public static Int16 ReadInt16(byte[] byteArray, int index)
        {
            bool isLittle = BitConverter.IsLittleEndian;
            try
            {
                if (BitConverter.IsLittleEndian == true)
                {
                    Array.Reverse(byteArray, index, 2);
                }
                return BitConverter.ToInt16(byteArray, index);
            }
            finally
            {
                if (isLittle == true)
                    Array.Reverse(byteArray, index, 2);
            }
        }

        /// <summary>
        /// Copies the two bytes out first, so the private reader, which reverses its whole
        /// argument, never touches the caller's array.
        /// </summary>
        [System.CLSCompliant(false)]
        public static ushort ReadUInt16(byte[] byteArray, int index)
        {
            byte[] byteArr = new byte[2];
            Array.Copy(byteArray, index, byteArr, 0, 2);
            return ReadUInt16(byteArr);
        }

        /// <summary>
        /// Each GetBytes overload returns a new big-endian array sized to its type: two bytes for
        /// 16-bit values and four for 32-bit ones. These are the arrays the header and record list
        /// hand to BinaryWriter.
        /// </summary>
        [System.CLSCompliant(false)]
        public static byte[] GetBytes(ushort value)
        {
            byte[] ret = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(ret);
            }

            return ret;
        }

        public static byte[] GetBytes(Int16 value)
        {
            byte[] ret = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(ret);
            }

            return ret;
        }

        public static byte[] GetBytes(int value)
        {
            byte[] ret = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(ret);
            }

            return ret;
        }

        [System.CLSCompliant(false)]
        public static byte[] GetBytes(uint value)
        {
            byte[] ret = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(ret);
            }

            return ret;
        }

        /// <summary>
        /// Expects exactly a two-byte array that it may reorder in place; both callers pass newly
        /// made arrays.
        /// </summary>
        static ushort ReadUInt16(byte[] byteArray)
        {
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(byteArray);
            }
            return BitConverter.ToUInt16(byteArray, 0);
        }

        [System.CLSCompliant(false)]
        public static ushort ReadUInt16(BinaryReader br)
        {
            return ReadUInt16(br.ReadBytes(2));
        }

        /// <summary>
        /// Maps each byte to the char with the same code point, with no text decoding, so 0x41 0x42
        /// becomes "AB". If offset + length runs past the array, the loop throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string ByteArrayToString(byte[] byteArray, int offset, int length)
        {
            List<char> res = new List<char>();

            for (int loop = offset; loop < offset + length; loop++)
            {
                res.Add((char)byteArray[loop]);
            }

            return new String(res.ToArray());
        }

        /// <summary>
        /// Each zero byte ends a string, so consecutive zeros yield empty strings and bytes after
        /// the last zero are dropped. For example, 0x41 0x00 0x00 0x42 gives ["A", ""].
        /// </summary>
        public static string[] SplitToStrings(byte[] byteArray)
        {
            List<string> res = new List<string>();

            List<char> curStr = new List<char>();
            for (int loop = 0; loop < byteArray.Length; loop++)
            {
                if (byteArray[loop] == 0)
                {
                    res.Add(new String(curStr.ToArray()));
                    curStr.Clear();
                    continue;
                }

                curStr.Add((char)byteArray[loop]);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Starts at index and stops as soon as maxNumber strings are collected. A maxNumber of one
        /// or less still returns the first string if a zero byte is found. For 0x41 0x00 0x42 0x00
        /// 0x43 0x00 with index 0 and maxNumber 2, the result is ["A", "B"].
        /// </summary>
        public static string[] SplitToStrings(byte[] byteArray, int index, int maxNumber)
        {
            List<string> res = new List<string>();

            List<char> curStr = new List<char>();
            for (int loop = index; loop < byteArray.Length; loop++)
            {
                if (byteArray[loop] == 0)
                {
                    res.Add(new String(curStr.ToArray()));
                    curStr.Clear();

                    if (res.Count >= maxNumber)
                        break;
                    continue;
                }

                curStr.Add((char)byteArray[loop]);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Returns the string at position index of the limited split. An index at or beyond the
        /// number of strings found throws IndexOutOfRangeException.
        /// </summary>
        public static string SplitToStrings(byte[] byteArr, int start, int max, int index)
        {
            string[] retval = SplitToStrings(byteArr, start, max);
            return retval[index];
        }

        #endregion
    }
}
