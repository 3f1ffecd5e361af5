/*
 * Decrypts an AES (RijndaelManaged) ciphertext region on demand at whatever plaintext position the
 * base class currently holds. Each refill seeks the encrypted stream to the block that contains
 * the position, builds a fresh decryptor and CryptoStream, and drops any plaintext that lies
 * before the position. The base class owns the buffer, the position and the length. fillBuffer
 * only fills decryptedBuffer from index 0 and reports how many bytes landed there. dataOffset is
 * where the ciphertext starts in the underlying stream, after the header.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ralmetra.Core.Utils.Encryption
{
    public class AESReadingAlgorithm : AbstractReadingAlgorithm
    {
        protected RijndaelManaged aes;

        protected long dataOffset;

        internal int BlockSize
        {
            get { return decryptor.InputBlockSize; }
        }

        protected bool firstRead = true;

        public AESReadingAlgorithm(RijndaelManaged rm, long decryptedLength, long dataOffset) : base(rm.CreateDecryptor())
        {
            this.DecryptedLength = decryptedLength;
            this.dataOffset = dataOffset;
            this.aes = rm;
        }

        public AESReadingAlgorithm(RijndaelManaged rm, long decryptedLength, long dataOffset, int bufSize) : 
            base(rm.CreateDecryptor(), bufSize)
        {
            this.DecryptedLength = decryptedLength;
            this.dataOffset = dataOffset;
            this.aes = rm;
        }

        /// <summary>
        /// Lets DecryptingStream replace the header's length after it has probed the last block, so
        /// reads stop at the corrected end.
        /// </summary>
        internal void updateDecryptedLen(long val)
        {
            this.DecryptedLength = val;
        }

        protected override int fillBuffer(Stream encrypted, int requested)
        {
            // Example with 16-byte blocks and position 40: blocksToSkip is 2 and restToSkip is 8,
            // and the seek target becomes 16 (one block back) plus dataOffset.
            int blocksToSkip = (int)(DecryptedPosition / decryptor.InputBlockSize);
            int restToSkip = (int)(DecryptedPosition % decryptor.InputBlockSize);

            bool moveBlockBack = false;
            long offsetToSeek = (long)blocksToSkip * decryptor.InputBlockSize;

            // In the default CBC mode, each ciphertext block depends on the one before it.
            // Decrypting the previous block first, and discarding it below, puts the chain in the
            // right state for the block we need. At position 0 no earlier block exists, so
            // decryption starts from the IV.
            if (blocksToSkip > 0)
            {
                offsetToSeek -= decryptor.InputBlockSize;
                moveBlockBack = true;
            }
            
            offsetToSeek += dataOffset;
            
            encrypted.Seek(offsetToSeek, SeekOrigin.Begin);

            // Each refill restarts decryption from a new seek point, so it needs a decryptor with
            // fresh chaining state rather than the one left by the last refill.
            decryptor = aes.CreateDecryptor();
            CryptoStream decryptedStream = new CryptoStream(encrypted, decryptor, CryptoStreamMode.Read);

            if (moveBlockBack)
            {
                byte[] padBuf = new byte[decryptor.InputBlockSize];
                decryptedStream.Read(padBuf, 0, padBuf.Length);
            }

            int inCache = 0;
            // The loop continues only while the buffer has room and the cached bytes have not yet
            // reached DecryptedLength.
            while (inCache < this.decryptedBuffer.Length && inCache + DecryptedPosition < DecryptedLength)
            {
                int read = decryptedStream.Read(decryptedBuffer, inCache, decryptedBuffer.Length - inCache);
                // The restToSkip bytes at the head of the first read lie before the requested
                // position. They are removed by shifting the rest down to index 0, and this
                // happens on the first pass only.
                read -= restToSkip;
                if (read <= 0)
                {
                    break;
                }

                if (restToSkip != 0) {
                    Array.Copy(decryptedBuffer, restToSkip, decryptedBuffer, 0, read);
                }

                inCache += read;
                restToSkip = 0;
                // Stops as soon as the caller's request is covered, even if the buffer still has
                // room.
                if (inCache >= requested) {
                    break;
                }
            }
            
            return inCache;
        }
    }
}
