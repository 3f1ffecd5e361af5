/*
 * Decodes UTF-8 bytes into UTF-16 chars in chunks. A partial multi-byte sequence is held in
 * lastChar, so a character split across two calls is finished on the next call. The pointer
 * ConvertUntil does the work; the array overload pins the buffers and clears held state on flush,
 * and Convert calls it with no stop char. Carriage returns are dropped and non-breaking spaces
 * become plain spaces. A byte that is neither ASCII nor a two- or three-byte lead is consumed
 * without writing a char.
 */
using System;

namespace Ralmetra.Core.Comm.Http
{
    public class Utf8Converter
    {
        /// <summary>
        /// Returns 0 when nothing is held and 1 for a lone lead byte, which leaves the high byte
        /// zero. It returns 2 for a three-byte lead packed with its second byte as
        /// lead&lt;&lt;8|second.
        /// </summary>
        public int BufferedBytes
        {
            get
            {
                if (lastChar == 0)
                    return 0;
                else if ((lastChar & 0xFF00) == 0)
                    return 1;
                else return 2;
            }
        }

        /// <summary>
        /// Holds 0 for nothing pending, or a lead byte such as 0xC3 or 0xE2. When a three-byte
        /// sequence lacks only its last byte, it holds the packed pair, e.g. 0xE282.
        /// </summary>
        private int lastChar;

        public unsafe void ConvertUntil (byte* bytes, int bytesIndex, int bytesCount, char* chars, int charsIndex, int charsCount, bool flush, out int bytesUsed, out int charsUsed, out bool completed, char? stopChar, out short lastCharBytes)
        {
            bytesUsed = 0;
            charsUsed = 0;
            lastCharBytes = 1;
            var pByteLimit = bytes + bytesIndex + bytesCount;
            var pCharLimit = chars + charsIndex + charsCount;
            var pByte = bytes + bytesIndex;
            var pChar = chars + charsIndex;
            completed = false;

            if (lastChar != 0)
            {
                // A held byte in 0xC0-0xDF needs one continuation byte: 0xC3 then 0xA9 gives
                // (0x03<<6)|0x29 = 0xE9. If no byte is available, the method returns with zero
                // counts and completed false.
                if ((lastChar & 0xFF00) == 0 && (lastChar & ~0x1f) == 0xc0)
                {
                    // use least significant byte (0xc0, 0xc1, 0xc2-0xdf)
                    if (pByte >= pByteLimit)
                        return;
                    lastChar &= 0x1f;
                    *pChar++ = (char) ((lastChar << 6) | (*pByte++ & ~0xc0));
                }
                else if ((lastChar & 0xFF00) == 0)
                {
                    // use least significant byte (0xe0-0xef)
                    if (pByte + 2 - 1 >= pByteLimit)
                        return;
                    lastChar &= 0xf;
                    uint t = (uint) (*pByte++ & ~0xc0);
                    *pChar++ = (char) ((lastChar << 12) | (t << 6) | (*pByte++ & ~0xc0));
                }
                else if ((lastChar >> 12) == 0xe)
                {
                    // process lastChar holding the lead and second bytes of a 3-byte sequence
                    if (pByte >= pByteLimit)
                        return;
                    // For a packed pair, bits 8-11 hold the lead's payload and the low six bits
                    // hold the second byte's. For example, 0xE282 followed by 0xAC gives
                    // (2<<12)|(2<<6)|0x2C = 0x20AC.
                    uint higher = (uint) ((lastChar >> 8) & 0xf);
                    uint lower = (uint) (lastChar & 0x3f);
                    *pChar++ = (char) ((higher << 12) | (lower << 6) | (*pByte++ & ~0xc0));
                }
                else
                    throw new Exception ("invalid lastchar!");
                lastChar = 0;

                if (stopChar != null)
                {
                    if (*(pChar - 1) == stopChar)
                    {
                        bytesUsed = (int) (pByte - bytes - bytesIndex);
                        charsUsed = (int) (pChar - chars - charsIndex);
                        completed = lastChar == 0;
                    }
                }
            }

            while (pByte < pByteLimit && pChar < pCharLimit)
            {
                int t = *pByte++;
                if (t <= 0x7f)
                {
                    // single byte
                    *pChar++ = (char) t;
                    lastCharBytes = 1;
                }
                else if ((t & ~0x1f) == 0xc0)
                {
                    // 2 bytes
                    if (pByte >= pByteLimit)
                    {
                        // incomplete sequence
                        lastChar = t;
                        // With flush, the lead byte is stepped back so it counts as unused.
                        // Without flush, it counts as used and stays held in lastChar.
                        if (flush)
                            pByte--;
                        break;
                    }
                    else
                    {
                        t &= 0x1f;
                        *pChar++ = (char) ((t << 6) | (*pByte++ & ~0xc0));
                        lastCharBytes = 2;
                    }
                }
                else if ((t & ~0xf) == 0xe0)
                {
                    // 3 bytes
                    if (pByte + 2 - 1 >= pByteLimit)
                    {
                        // incomplete sequence
                        lastChar = t;
                        // If exactly one byte follows the lead, it is packed in. Without flush,
                        // both bytes are consumed and held. With flush, the second byte is left
                        // unread and the lead is stepped back, so bytesUsed excludes the whole
                        // fragment.
                        if (pByte < pByteLimit)
                        {
                            lastChar = (int) (t << 8 | *pByte);
                            if (!flush)
                                pByte++;
                        }
                        if (!flush)
                            break;
                        pByte--;
                        break;
                    }
                    else
                    {
                        // E4 B8 AD gives (0x4<<12)|(0x38<<6)|0x2D = 0x4E2D.
                        uint dt = (uint) t;
                        dt &= 0xf;
                        uint w = (uint) ((dt << 12) | ((uint) ((*pByte++ & ~0xc0) << 6)));
                        *pChar++ = (char) (w | (uint) (*pByte++ & ~0xc0));
                        lastCharBytes = 3;
                    }
                }

                // A decoded '\r' is dropped by stepping pChar back, so the next char overwrites it
                // and charsUsed does not count it.
                if (pChar > chars && *(pChar - 1) == '\r')
                    --pChar;

                if (pChar > chars)
                {
                    // non-breaking space.
                    if (*(pChar - 1) == 160)
                        *(pChar - 1) = (char) 32;

                    // The stop char stays in the output and is counted in charsUsed. bytesUsed
                    // ends right after its bytes, and the rest of the input is left for the next
                    // call.
                    if (stopChar != null)
                    {
                        if (*(pChar - 1) == stopChar)
                        {
                            break;
                        }
                    }
                }
            }

            bytesUsed = (int) (pByte - bytes - bytesIndex);
            charsUsed = (int) (pChar - chars - charsIndex);
            completed = lastChar == 0;
        }

        public void Convert (byte[] buffer, int bufferPos, int bytesToUse, char[] charBuffer, int charIndex, int charsToUse, bool flush, out int bytesUsed, out int charsUsed, out bool completed)
        {
            // Plain conversion with no stop char; the byte length of the last char is discarded.
            ConvertUntil (buffer, bufferPos, bytesToUse, charBuffer, charIndex, charsToUse, flush, out bytesUsed, out charsUsed, out completed, null, out _);
        }

        public unsafe void ConvertUntil (byte[] buffer, int bufferPos, int bytesToUse, char[] charBuffer, int charIndex, int charsToUse,
                                         bool flush, out int bytesUsed, out int charsUsed, out bool completed, char? stopChar, out short lastCharBytes)
        {
            fixed (byte* Bytes = buffer)
            {
                fixed (char* Chars = charBuffer)
                {
                    ConvertUntil (Bytes, bufferPos, bytesToUse, Chars, charIndex, charsToUse,
                                  flush, out bytesUsed, out charsUsed, out completed, stopChar, out lastCharBytes);
                    // On flush the fragment bytes were already reported as unused. Dropping the
                    // held state means that when a caller passes them in again, they are not also
                    // waiting in lastChar.
                    if (flush)
                        lastChar = 0;
                }
            }
        }

        /// <summary>
        /// Discards any held partial sequence without writing it out, after which BufferedBytes
        /// reads 0.
        /// </summary>
        public void Flush ()
        {
            lastChar = 0;
        }
    }
}
