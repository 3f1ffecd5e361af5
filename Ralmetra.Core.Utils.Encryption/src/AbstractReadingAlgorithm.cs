/*
 * Buffered reader over an encrypted stream that tracks a plaintext position and length, separate
 * from the wrapped stream's own position. Read first serves bytes still unread in decryptedBuffer,
 * then calls the subclass's fillBuffer, which refills the buffer from index 0 at the current
 * DecryptedPosition. Every consumed byte passes through SetPosition. SetPosition moves the
 * position and either keeps BufferReadIndex in step or drops the buffer (BytesInBuffer = 0) when
 * the move leaves it. Dispose releases the decryptor and the buffer.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ralmetra.Core.Utils.Encryption
{
    public abstract class AbstractReadingAlgorithm : IReadingAlgorithm, IDisposable
    {
        public const int DEFAULT_BUF_SIZE = 8 * 1024;

        protected ICryptoTransform decryptor;
        protected byte[] decryptedBuffer;

        protected long _decryptedLength = 0;
        protected long _decryptedPosition = 0;

        protected abstract int fillBuffer(Stream encrypted, int requested);

        public AbstractReadingAlgorithm(ICryptoTransform decryptor) : this(decryptor, DEFAULT_BUF_SIZE) {}

        public AbstractReadingAlgorithm(ICryptoTransform decryptor, int bufSize)
        {
            // The buffer must hold at least one cipher block, because refills decrypt whole blocks
            // into it.
            if (bufSize < decryptor.InputBlockSize) {
                throw new Exception("Buffer size must be at least equal encrypting algorithm block size (" + bufSize + " < " + decryptor.InputBlockSize + ")");
            }

            this.decryptor = decryptor;
            this.decryptedBuffer = new byte[bufSize];
        }

        public virtual long DecryptedLength { 
            get { return this._decryptedLength; } 
            protected set { this._decryptedLength = value; }
        }
        public virtual long DecryptedPosition { 
            get { return this._decryptedPosition; } 
            protected set { this._decryptedPosition = value; }
        }

        int BytesInBuffer { get; set; }
        int BufferReadIndex { get; set; }

        int AvailableBytes
        {
            get {
                // An empty buffer reports zero available bytes, whatever the read index still
                // says.
                if (BytesInBuffer == 0) {
                    return 0;
                }
                return BytesInBuffer - BufferReadIndex;
            }
        }

        public virtual int Read(Stream encrypted, byte[] buffer, int offset, int count)
        {
            if (count == 0) {
                return 0;
            }
            
            // Once the position has reached the plaintext length, every call returns 0. Stream
            // consumers take that as end of data.
            if (DecryptedPosition == DecryptedLength) {
                return 0;
            }

            // getFromBuffer advances the position itself through SetPosition. By the time
            // fillBuffer runs, the position is already past the buffered bytes, so no byte is
            // delivered twice.
            int done = getFromBuffer(buffer, offset, count);
            
            if (done == count) {
                return done;
            }
            
            int lastSize = 0;
            do {
                BytesInBuffer = fillBuffer(encrypted, count);

                // Copies no more than the caller still needs. The rest of the refilled buffer
                // stays available for the next Read.
                int copy = Math.Min(BytesInBuffer, count - done);
                
                if (copy > 0) {
                    Array.Copy(decryptedBuffer, 0, buffer, done + offset, copy);
                }
                
                done += copy;
                // Advancing through SetPosition keeps the position capped at DecryptedLength.
                SetPosition(copy, SeekOrigin.Current);
                
                lastSize = copy;
            } while(done < count && BytesInBuffer != 0);
            
            // Marks the bytes just copied as consumed. Example: if fillBuffer returned 512 bytes
            // and count was 100, copy is 100 and BufferReadIndex becomes 100, so the next Read
            // takes bytes 100–199 straight from the buffer.
            BufferReadIndex = lastSize;
            
            return done;
        }

        protected int getFromBuffer(byte[] buffer, int offset, int count)
        {
            if (BytesInBuffer == 0 || BufferReadIndex == BytesInBuffer) {
                return 0;
            }
            
            // A read index past the buffered count means the position and the buffer fell out of
            // step, and this is reported instead of copying.
            if (BufferReadIndex > BytesInBuffer) {
                throw new Exception("Unexpected read state: readIndex = " + BufferReadIndex + ", inBuffer = " + BytesInBuffer);
            }

            int fromBuf = Math.Min(AvailableBytes, count);
            Array.Copy(decryptedBuffer, BufferReadIndex, buffer, offset, fromBuf);
            SetPosition(fromBuf, SeekOrigin.Current);
            return fromBuf;
        }

        // returns new position!
        public long SetPosition(long offset, SeekOrigin origin) 
        {
            // Computes the new target for each origin, capped at DecryptedLength, then maps the
            // move onto the buffer. A forward move within the unread bytes, or a backward move
            // within the bytes already read, only shifts BufferReadIndex. Any other move empties
            // the buffer, so the next Read refills at the new position.
            long oldPos = DecryptedPosition;
            switch (origin) {
                case SeekOrigin.Begin:
                    DecryptedPosition = offset > DecryptedLength ? DecryptedLength : offset;
                    break;
                case SeekOrigin.Current:
                    DecryptedPosition = DecryptedPosition + offset > DecryptedLength ? DecryptedLength : DecryptedPosition + offset;
                    break;
                case SeekOrigin.End:
                    if (offset >= 0) {
                        DecryptedPosition = DecryptedLength;
                    }
                    else {
                        offset = -1 * offset;
                        // Example with length 100: offset -16 from End gives 84, and offset -200
                        // gives 0.
                        DecryptedPosition = offset > DecryptedLength ? 0 : DecryptedLength - offset;
                    }
                    break;
            }

            int moved = (int)(DecryptedPosition - oldPos);

            if (moved > 0) {
                // Example with 100 bytes buffered and index 40: a move of +30 gives index 70,
                // while +60 equals AvailableBytes and drops the buffer.
                if (moved < AvailableBytes) {
                    BufferReadIndex += moved;
                }
                else {
                    BytesInBuffer = 0;
                }
            }
            else if (moved < 0) {
                if (BufferReadIndex + moved >= 0) {
                    BufferReadIndex += moved;
                }
                else {
                    BytesInBuffer = 0;
                }
            }

            return DecryptedPosition;
        }

        public virtual void Dispose()
        {
            // Releases the transform and the buffer, so the reader cannot be used again
            // afterwards.
            if (decryptor != null) {
                decryptor.Dispose();
            }
            decryptedBuffer = null;
        }
    }
}
