/*
 * Write-only Stream that encrypts with AES (RijndaelManaged) into a seekable stream, in the layout
 * DecryptingStream reads. open writes a header of a 2-byte cipher id and an 8-byte length
 * placeholder, optionally followed by a master-key container padded with random bytes, and then
 * creates the encryptor. Each write encrypts all whole blocks except the last pending one, which
 * stays in finalBlock. Close encrypts that tail with TransformFinalBlock, which adds padding.
 * After every ciphertext write, the length field at offset 2 is read back and increased in place.
 * Static helpers cover byte and string encryption and a seeded letter hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ralmetra.Core.Utils.Encryption
{
    public class EncryptingStream : AbstractCryptoStream
    {
        /// <summary>
        /// Header layout: ALG_ID_SIZE bytes of cipher id, then the 8-byte length field, which
        /// together make INITIAL_DATA_OFFSET.
        /// </summary>
        public const long ALG_ID_SIZE = 2;
        public const long INITIAL_DATA_OFFSET = 10;

        public const int MASTER_KEY_MIN_SIZE = 128;

        internal static byte ENC_OFFSET_DEC = 186;
        internal static byte ENC_OFFSET_INC = 170;

        protected ICryptoTransform encryptor;

        protected bool addHeader;

        /// <summary>
        /// Holds up to one block of plaintext not yet encrypted. It must go through
        /// TransformFinalBlock at Close.
        /// </summary>
        MemoryStream finalBlock;


        // encrytion tools
        public static byte[] EncryptString(string s, byte[] key)
        {
            return EncryptString(s, key, null);
        }

        public static byte[] EncryptString(string s, byte[] key, byte[] iv)
        {
            // Null or empty strings give null. A null key gives the plain UTF-8 bytes.
            if (string.IsNullOrEmpty(s)) {
                return null;
            }

            // no encrytion key - send the same string as output
            if (key == null) {
                return Encoding.UTF8.GetBytes(s);
            }

            return Encrypt(Encoding.UTF8.GetBytes(s), key, iv);
        }

        public static byte[] Encrypt(byte[] b, byte[] key)
        {
            return Encrypt(b, key, null);
        }

        public static byte[] Encrypt(byte[] b, byte[] key, byte[] iv)
        {
            // no encrytion key - send the same buffer as output

            if (key == null) {
                return b;
            }

            if (b == null || b.Length == 0) {
                return b;
            }

            // The key doubles as the IV when none is given.
            EncryptingStream ms = new EncryptingStream(
                new EncryptionKey()
                {
                    key = key,
                    iv = iv != null ? iv : key
                });
            
            MemoryStream output = new MemoryStream();
            ms.open(output);

            ms.WriteAndGetEncryptedBytesCount(b, 0, b.Length);
            
            // The output is complete only after Close, which writes the final padded block and
            // updates the length field.
            ms.Close();

            return output.ToArray();
        }

        public static string hashString(string s, byte[] seed)
        {
            // Prepends the seed as ASCII text and hashes the UTF-8 bytes with MD5. Each digest
            // byte then becomes one letter: even bytes map to 'A' plus byte mod 25, odd bytes to
            // 'a' plus byte mod 25. For example, 200 gives 'A' and 27 gives 'c', so the result is
            // 16 letters from A–Y and a–y.
            if (s == null) {
                return null;
            }

            // An empty string returns an empty string without hashing.
            if (s.Length == 0) {
                return "";
            }

            StringBuilder b = new StringBuilder();
            if (seed != null && seed.Length != 0) {
                b.Append(Encoding.ASCII.GetString(seed));
            }
            b.Append(s);

            byte[] hash = getHash(Encoding.UTF8.GetBytes(b.ToString()));

            MemoryStream m = new MemoryStream();
            foreach (byte single in hash) {
                if (single % 2 == 0) {
                    m.WriteByte((byte)((single % 25) + 'A'));
                }
                else {
                    m.WriteByte((byte)((single % 25) + 'a'));
                }
            }

            return getStringFromBytes(m.ToArray());
        }


        private static byte[] getHash(byte[] input)
        {
            MD5 hashProvider = new MD5CryptoServiceProvider();

            return hashProvider.ComputeHash(input);
        }





        public EncryptingStream(EncryptionKey master) : this(master, null, false) {}

        public EncryptingStream(EncryptionKey master, EncryptionKey subscription) : base(master, subscription) {}

        private EncryptingStream(EncryptionKey master, EncryptionKey subscription, bool writeHeader) : base(master, subscription)
        {
            // addHeader decides whether writeHeader appends the master-key container after the
            // length field.
            this.addHeader = writeHeader;
        }

        public override void open(string path)
        {
            this.open(File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None));
        }

        public override void open(string path, Cipher cipher)
        {
            this.cipher = cipher;
            this.open(File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None));
        }

        public override void open(Stream underlaying)
        {
            // The wrapped stream must be seekable because the header's length field is rewritten
            // after every write.
            if (!underlaying.CanSeek) {
                throw new Exception("Encrypting stream can only wrap seekable streams");
            }

            stream = underlaying;

            // The header is written here, before any ciphertext, so open must come before the
            // first Write.
            this.encryptor = createEncryptor(cipher);
        }

        public override void open(Stream underlaying, Cipher cipher)
        {
            stream = underlaying;
            this.cipher = cipher;

            this.encryptor = createEncryptor(cipher);
        }

        protected virtual ICryptoTransform createEncryptor(Cipher cipher)
        {
            // The header goes at the wrapped stream's current position, ahead of all ciphertext.
            writeHeader(stream);

            switch (cipher) 
            {
                case Cipher.NONE:
                case Cipher.AES128:
                    RijndaelManaged managed = new RijndaelManaged();

                    // Keys and IVs of another size are copied into zero-filled arrays, truncating
                    // or zero-padding them. DecryptingStream derives them the same way, which is
                    // what lets it decrypt this output.
                    byte[] key = new byte[EncryptionKey.DEFAULT_KEY_SIZE_BYTES];
                    if (masterKey.key.Length != EncryptionKey.DEFAULT_KEY_SIZE_BYTES) {
                        Array.Copy(masterKey.key, 0, key, 0, Math.Min(key.Length, masterKey.key.Length));
                    }
                    else {
                        key = masterKey.key;
                    }

                    managed.Key = key;

                    byte[] iv = new byte[EncryptionKey.DEFAULT_KEY_SIZE_BYTES];
                    if (masterKey.iv.Length != EncryptionKey.DEFAULT_IV_SIZE_BYTES) {
                        Array.Copy(masterKey.iv, 0, iv, 0, Math.Min(iv.Length, masterKey.iv.Length));
                    }
                    else {
                        iv = masterKey.iv;
                    }

                    managed.IV = iv;

                    var encryptor = managed.CreateEncryptor();
                    // The capacity is one block, the most finalBlock holds between writes.
                    this.finalBlock = new MemoryStream(encryptor.InputBlockSize);
                    return encryptor;
                default:
                    throw new NotSupportedException("Encryption with " + Enum.GetName(typeof(Cipher), cipher) + " is not supported");
            }


        }

        protected virtual void writeHeader(Stream s)
        {
            BinaryWriter writer = new BinaryWriter(s);

            // 2 bytes - cipher
            writer.Write((short)cipher);
            // 8 bytes = decrypted length (later updates)
            writer.Write((long)0);

            if (addHeader) 
            {
                writeMasterKey(writer);
            }

            writer.Flush();
        }

        protected long writeMasterKey(BinaryWriter writer)
        {
            // Writes the container from EncryptionKey.encrypt, then random filler, and returns the
            // padded size. Anything under 128 bytes pads to 128. Otherwise it pads to the power of
            // two above the length: 200 bytes pads to 256 with 56 random bytes, and exactly 256
            // pads to 512.
            byte[] banana = this.masterKey.encrypt(this.subscriptionKey, cipher);
            int length = banana.Length;

            writer.Write(banana);

            if (length < MASTER_KEY_MIN_SIZE)
            {
                fillRandomData(writer, MASTER_KEY_MIN_SIZE - length);
                return MASTER_KEY_MIN_SIZE;
            }

            // pad data to 2^(n+1), where 2^n <= length
            int powerOfTwo = (int)Math.Log(length, 2);
            int padTo = (int)Math.Pow(2, powerOfTwo + 1);
            fillRandomData(writer, padTo - length);
            return padTo;
        }




        protected void fillRandomData(BinaryWriter writer, int howMany)
        {
            byte[] randomBytes = new byte[howMany];
            using (var r = RandomNumberGenerator.Create())
            {
                r.GetBytes(randomBytes);
            }

            writer.Write(randomBytes);
        }

        protected void updateStreamLenInfo(Stream s, int written)
        {
            // Reads the 8-byte field after the cipher id, adds written to it, writes it back, and
            // restores the previous position so later ciphertext continues where it left off.
            long lastStreamPos = s.Position;
            s.Seek(ALG_ID_SIZE, SeekOrigin.Begin);

            var reader = new BinaryReader(s);
            long length = reader.ReadInt64();

            s.Seek(ALG_ID_SIZE, SeekOrigin.Begin);
            var writer = new BinaryWriter(s);
            writer.Write(length + written);
            writer.Flush();

            s.Seek(lastStreamPos, SeekOrigin.Begin);
        }



        #region Stream implemenation

        public override bool CanRead
        {
            // cannot read
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return stream != null && stream.CanSeek; }
        }

        public override bool CanWrite
        {
            // we can only write :)
            get { return stream != null && stream.CanWrite; }
        }

        public override long Length
        {
            get
            {
                if (this.stream == null) {
                    return 0;
                }

                return this.stream.Length;
            }
        }

        public override long Position
        {
            // This is the wrapped stream's raw position, header included, unlike DecryptingStream,
            // which reports plaintext positions.
            get { return this.stream.Position; }
            set { this.stream.Position = value; }
        }

        public override void Close()
        {
            // After any write with data, finalBlock holds at least one byte, so this branch always
            // writes the padded last block. TransformFinalBlock pads it, so the block written can
            // be longer than the pending bytes.
            if (finalBlock != null && finalBlock.Length > 0)
            {
                // write final bytes
                var lastBlock = encryptor.TransformFinalBlock(finalBlock.ToArray(), 0, (int)finalBlock.Length);
                stream.Write(lastBlock, 0, lastBlock.Length);

                updateStreamLenInfo(stream, lastBlock.Length);

                // finalBlock is replaced with an empty stream, so a second Close writes nothing
                // more.
                finalBlock = new MemoryStream(finalBlock.Capacity);
            }

            base.Close();
        }

        public override void Flush()
        {
            this.stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Encrypting stream can only write");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (this.CanSeek) {
                return this.stream.Seek(offset, origin);
            }
            else {
                throw new NotSupportedException("Seek is not supported by EncryptingStream wrapping " + stream.ToString());
            }
        }

        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteAndGetEncryptedBytesCount(buffer, offset, count);
        }

        public int WriteAndGetEncryptedBytesCount(byte[] buffer, int offset, int count)
        {
            // Prepends the pending bytes, then encrypts everything except the trailing partial
            // block, or except the last full block when the total is block-aligned. Example with
            // 16-byte blocks: 5 pending plus 40 new is 45, so 32 bytes are encrypted and 13 stay
            // pending. A total of 48 encrypts 32 and keeps 16.
            using (var buf = new MemoryStream())
            {
                if (finalBlock.Length > 0)
                {
                    buf.Write(finalBlock.GetBuffer(), 0, (int)finalBlock.Length);
                    finalBlock = new MemoryStream(encryptor.InputBlockSize);
                }

                buf.Write(buffer, offset, count);

                int lenToEncrypt = (int)buf.Length;
                if (lenToEncrypt % encryptor.InputBlockSize != 0) {
                    lenToEncrypt -= encryptor.InputBlockSize - (encryptor.InputBlockSize - (int)(buf.Length % encryptor.InputBlockSize));
                } else {
                    lenToEncrypt -= encryptor.InputBlockSize;
                }

                int restLen = (int)(buf.Length - lenToEncrypt);
                finalBlock.Write(buf.GetBuffer(), lenToEncrypt, restLen);

                // Example: with 10 bytes in total, lenToEncrypt is 0, everything stays pending,
                // and nothing is written.
                if (lenToEncrypt <= 0) {
                    return 0;
                }

                byte[] encrypted = new byte[lenToEncrypt];
                // TransformBlock keeps its chaining state between calls, so successive writes
                // continue one cipher chain.
                int encLen = encryptor.TransformBlock(buf.GetBuffer(), 0, lenToEncrypt, encrypted, 0);

                stream.Write(encrypted, 0, encLen);

                // The length field grows by the bytes encrypted, which match the ciphertext size
                // here because padding is only added at Close.
                updateStreamLenInfo(stream, lenToEncrypt);

                return encLen;
            }
        }

        #endregion
    }
}
