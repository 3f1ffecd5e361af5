/*
 * Read-only Stream that decrypts data in the layout EncryptingStream writes. open reads the
 * header: a 2-byte cipher id, an 8-byte plaintext length, and optionally an encrypted master-key
 * container. It then builds the AES reader from the master key. After that, Read, Seek, Length and
 * Position all delegate to the IReadingAlgorithm, which seeks the wrapped stream itself on each
 * refill. The static Decrypt helpers wrap a byte array in a MemoryStream and drain it through this
 * class.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ralmetra.Core.Utils.Encryption
{
    public class DecryptingStream : AbstractCryptoStream
    {
        /// <summary>
        /// Serves both as the reader's buffer size and as the copy chunk in Decrypt. It is a whole
        /// number of 16-byte AES blocks.
        /// </summary>
        private const int DECRYPT_BUF = 256;

        protected IReadingAlgorithm encReader;

        protected long decryptedLength;

        /// <summary>
        /// Ciphertext starts right after the 10-byte header unless a key container follows it. In
        /// that case readHeader adds the container's padded size.
        /// </summary>
        protected long dataOffset = EncryptingStream.INITIAL_DATA_OFFSET;

        protected bool hasHeader = false;

        protected int? bufferSize = null;

        public DecryptingStream(EncryptionKey subscriptionKey) : base(null, subscriptionKey) {}

        public DecryptingStream(EncryptionKey key, int bufSize) : base(null, key)
        {
            this.bufferSize = bufSize;
        }

        public DecryptingStream(EncryptionKey subscriptionKey, bool hasHeader) : base(null, subscriptionKey)
        {
            this.hasHeader = hasHeader;
        }

        public static string DecryptString(byte[] s, byte[] key)
        {
            return DecryptString(s, key, null);
        }

        public static string DecryptString(byte[] s, byte[] key, byte[] iv)
        {
            // Null or empty input gives null. A null key means the bytes are plain UTF-8 and are
            // decoded as they are.
            if (s == null || s.Length == 0) {
                return null;
            }

            if (key == null) {
                return getStringFromBytes(s);
            }

            return getStringFromBytes(Decrypt(s, key, iv));
        }

        public static byte[] Decrypt(byte[] b, byte[] key)
        {
            return Decrypt(b, key, null);
        }

        public static byte[] Decrypt(byte[] b, byte[] key, byte[] iv)
        {
            // The key doubles as the IV when none is given, the same default
            // EncryptingStream.Encrypt uses, so the two round-trip.
            DecryptingStream s = new DecryptingStream(
                new EncryptionKey()
                {
                    key = key,
                    iv = iv != null ? iv : key
                },
                DECRYPT_BUF);

            MemoryStream ms = new MemoryStream(b);
            s.open(ms);

            BinaryReader reader = new BinaryReader(s);

            MemoryStream decrypted = new MemoryStream();
            int readed = 0;

            byte[] buf = new byte[DECRYPT_BUF];
            do {
                // Reading ends when the stream returns 0, which happens once the plaintext
                // position reaches the stored length.
                readed = reader.Read(buf, 0, buf.Length);
                if (readed > 0) {
                    decrypted.Write(buf, 0, readed);
                }
            } while (readed > 0);

            return decrypted.ToArray();
        }




        public override void open(string path)
        {
            this.open(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        public override void open(string path, Cipher cipher)
        {
            this.open(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read), cipher);
        }

        public override void open(Stream underlaying)
        {
            // The header is consumed from the wrapped stream's current position, so the stream
            // must be positioned at the start of the encrypted data.
            this.stream = underlaying;
            this.cipher = readHeader(stream);
        }

        public override void open(Stream underlaying, Cipher cipher)
        {
            this.stream = underlaying;

            this.readHeader(stream);
            if (this.cipher != cipher) {
                throw new Exception("Stream is not encrypted with given type of cipher");
            }
        }

        protected virtual Cipher readHeader(Stream s)
        {
            // Reads the header in order: cipher id, then plaintext length, then, with hasHeader,
            // the key container. With hasHeader, the master key is decrypted from the container
            // using the subscription key, and dataOffset grows by the container's padded size.
            // Otherwise the subscription key itself serves as the master key.
            BinaryReader reader = new BinaryReader(s);
            
            var cipher = reader.ReadInt16();

            decryptedLength = reader.ReadInt64();

            if (hasHeader)
            {
                this.masterKey = new EncryptionKey();
                this.dataOffset += this.masterKey.decrypt(s, subscriptionKey);
            }
            else 
            {
                this.masterKey = subscriptionKey.Clone();
            }

            // The reader must be created after dataOffset and masterKey are final, because it
            // captures both.
            this.encReader = createReader((Cipher)cipher, reader);

            if (this.cipher == Cipher.AES128) 
            {
                fixAesDecryptedLength();
            }

            return (Cipher)cipher;
        }

        private void fixAesDecryptedLength()
        {
            // read last block to check the size - it may be shorter than 16 bytes
            if (CanSeek) 
            {
                // Reads from one block before the end until the reader stops. The reported length
                // becomes the position where reading started plus the bytes actually obtained, and
                // the stream then returns to the start.
                AESReadingAlgorithm aes = (AESReadingAlgorithm)encReader;
                // Seek goes through SetPosition on the reader, so resetPos is the plaintext
                // position one block before the stored length, or 0 if the data is shorter than a
                // block.
                long resetPos = Seek(-1 * aes.BlockSize, SeekOrigin.End);

                byte[] buf = new byte[aes.BlockSize];
                int readedTotal = 0;
                int readed = 0;

                while ((readed = encReader.Read(stream, buf, 0, buf.Length)) > 0) {
                    readedTotal += readed;
                }

                Seek(0, SeekOrigin.Begin);

                // Example with stored length 100 and 16-byte blocks: resetPos is 84, and if all 16
                // bytes come back the length stays 100.
                aes.updateDecryptedLen(resetPos + readedTotal);
            }
        }

        protected virtual IReadingAlgorithm createReader(Cipher cipher, BinaryReader reader)
        {

            // NONE and AES128 take the same AES path.
            switch (cipher) {
                case Cipher.NONE:
                case Cipher.AES128:
                    RijndaelManaged managed = new RijndaelManaged();

                    // Keys and IVs of any other length are copied into zeroed 16-byte arrays,
                    // truncating longer ones and zero-padding shorter ones. A 10-byte key, for
                    // example, gets 6 trailing zero bytes. This is the same derivation
                    // EncryptingStream uses.
                    byte[] key = new byte[EncryptionKey.DEFAULT_KEY_SIZE_BYTES];
                    if (masterKey.key.Length != EncryptionKey.DEFAULT_KEY_SIZE_BYTES) {
                        Array.Copy(masterKey.key, 0, key, 0, Math.Min(key.Length, masterKey.key.Length));
                    }
                    else {
                        key = masterKey.key;
                    }

                    managed.Key = key;

                    byte[] iv = new byte[EncryptionKey.DEFAULT_IV_SIZE_BYTES];
                    if (masterKey.iv.Length != EncryptionKey.DEFAULT_IV_SIZE_BYTES) {
                        Array.Copy(masterKey.iv, 0, iv, 0, Math.Min(iv.Length, masterKey.iv.Length));
                    }
                    else {
                        iv = masterKey.iv;
                    }

                    managed.IV = iv;

                    // Without an explicit size, the reader uses its default buffer of
                    // DEFAULT_BUF_SIZE.
                    if (!bufferSize.HasValue) {
                        return new AESReadingAlgorithm(managed, this.decryptedLength, this.dataOffset);
                    }
                    else {
                        return new AESReadingAlgorithm(managed, this.decryptedLength, this.dataOffset, bufferSize.Value);
                    }
                default:
                    throw new CryptographicException("Decryption with " + Enum.GetName(typeof(Cipher), cipher) + " is not supported");
            }


            
        }



        #region Stream implementation

        public override bool CanRead
        {
            get { return stream != null && stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return stream != null && stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            // Returns the plaintext length from the header (possibly corrected), not the wrapped
            // stream's length.
            get { return encReader.DecryptedLength; }
        }

        public override long Position
        {
            get { return encReader.DecryptedPosition; }
            // Setting the position only moves the reader's plaintext position, capped at the
            // length. The wrapped stream is repositioned on the next refill.
            set { encReader.SetPosition(value, SeekOrigin.Begin); }
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException();

            if (offset < 0)
                throw new ArgumentOutOfRangeException("negative offset");

            if (count < 0)
                throw new ArgumentOutOfRangeException("negative count");

            if (offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException("offset + count > buffer.Length");

            // Reads start at the plaintext position whatever the wrapped stream's position is,
            // because fillBuffer seeks before decrypting.
            return encReader.Read(stream, buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (CanSeek) {
                // Returns the new plaintext position computed by SetPosition.
                return encReader.SetPosition(offset, origin);
            }
            else {
                throw new NotSupportedException("Seek is not supported by DecryptingStream wrapping " + stream.ToString());
            }
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Decrypting stream can only read");
        }

        public override void Close()
        {
            // Closes the wrapped stream as well, then releases the reader's decryptor and buffer.
            stream.Close();
            if (encReader != null) {
                encReader.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
            base.Dispose(disposing);
            if (encReader != null) {
                encReader.Dispose();
            }
        }

        #endregion
    }
}
