/*
 * Holds an AES key and IV as raw byte arrays and serialises them into a container for embedding in
 * an encrypted stream's header. encrypt writes the key and IV with length prefixes, optionally
 * AES-encrypts them with another key, and wraps the result with a cipher id and a length. decrypt
 * reads such a container back into this instance and returns the padded size used to locate the
 * data that follows. Equality and hashing compare array contents, and Dispose drops the
 * references.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ralmetra.Core.Utils.Encryption
{
    public class EncryptionKey : IDisposable
    {
        public const int DEFAULT_KEY_SIZE_BYTES = 16;
        public const int DEFAULT_IV_SIZE_BYTES = 16;

        public byte[] key;
        public byte[] iv;
        

        public static EncryptionKey GenerateRandomEncryptionKey()
        {
            // Fills both 16-byte arrays from the platform's cryptographic random number generator.
            var key = new EncryptionKey(DEFAULT_KEY_SIZE_BYTES, DEFAULT_IV_SIZE_BYTES);

            using (var rand = RandomNumberGenerator.Create())
            {
                rand.GetBytes(key.key);
                rand.GetBytes(key.iv);
            }

            return key;
        }

        /// <summary>
        /// Leaves key and iv null until callers assign them or decrypt fills them.
        /// </summary>
        public EncryptionKey() {}

        public EncryptionKey(int keyLength, int vectorLength)
        {
            this.key = new byte[keyLength];
            this.iv = new byte[vectorLength];
        }






        public byte[] encrypt(EncryptionKey enc, Cipher cipher)
        {
            // Inner layout: int32 key length, key bytes, int32 IV length, IV bytes, with a length
            // of 0 for a missing array. With enc set, the inner bytes are encrypted as a whole
            // using enc's key and IV, and NONE is treated like AES128. Outer layout: int16 cipher
            // id, int32 byte count, then the bytes.
            var stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            if (key != null) {
                writer.Write(key.Length);
                writer.Write(key);
            }
            else {
                writer.Write(0);
            }

            if (iv != null) {
                writer.Write(iv.Length);
                writer.Write(iv);
            }
            else {
                writer.Write(0);
            }

            // Closing the writer flushes it. MemoryStream.ToArray still works after the stream is
            // closed.
            writer.Close();

            byte[] encryptedWithEnclosedKey = null;

            if (enc == null) {
                encryptedWithEnclosedKey = stream.ToArray();
            }
            else {
                ICryptoTransform aes = null;

                switch (cipher) {
                    case Cipher.NONE:
                    case Cipher.AES128:
                        RijndaelManaged managed = new RijndaelManaged();
                        managed.Key = enc.key;
                        managed.IV = enc.iv;

                        aes = managed.CreateEncryptor();
                        break;
                    default:
                        throw new Exception("Unable to encrypt master key");
                }

                encryptedWithEnclosedKey = aes.TransformFinalBlock(stream.ToArray(), 0, stream.ToArray().Length);
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter containerWriter = new BinaryWriter(ms);

            containerWriter.Write((short)cipher);
            containerWriter.Write(encryptedWithEnclosedKey.Length);
            containerWriter.Write(encryptedWithEnclosedKey);
            containerWriter.Close();

            return ms.ToArray();
        }

        public long decrypt(Stream input, EncryptionKey key)
        {
            // Reads the outer container from the input's current position, leaving the input just
            // past the container bytes. A null key means the inner bytes are taken as stored. The
            // result replaces this instance's key and IV.
            ICryptoTransform decryptor = null;
            BinaryReader containerReader = new BinaryReader(input);
            var cipher = (Cipher)containerReader.ReadInt16();

            if (key != null) {
                switch (cipher) {
                    case Cipher.NONE:
                    case Cipher.AES128:
                        RijndaelManaged managed = new RijndaelManaged();
                        managed.Key = key.key;
                        managed.IV = key.iv;

                        decryptor = managed.CreateDecryptor();
                        break;
                    default:
                        throw new Exception("Unable to decrypt master key");
                }
            }

            int containerLength = containerReader.ReadInt32();
            var containerBuf = containerReader.ReadBytes(containerLength);
    
            var masterKeyData = containerBuf;
            if (decryptor != null) {
                masterKeyData = decryptor.TransformFinalBlock(containerBuf, 0, containerLength);
            }

            MemoryStream ms = new MemoryStream(masterKeyData);
            ms.Seek(0, SeekOrigin.Begin);
            
            containerReader = new BinaryReader(ms);
            containerLength = containerReader.ReadInt32();
            this.key = containerReader.ReadBytes(containerLength);

            containerLength = containerReader.ReadInt32();
            this.iv = containerReader.ReadBytes(containerLength);

            // Applies the same padding rule as writeMasterKey, here to the container's byte count.
            // Under 128 gives 128; otherwise the result is the power of two above, so 144 gives
            // 256.
            if (containerBuf.Length < EncryptingStream.MASTER_KEY_MIN_SIZE)
            {
                return EncryptingStream.MASTER_KEY_MIN_SIZE;
            }

            int powerOfTwo = (int)Math.Log(containerBuf.Length, 2);
            int padTo = (int)Math.Pow(2, powerOfTwo + 1);

            return padTo;
        }

        public EncryptionKey Clone()
        {
            // The clone shares the same arrays rather than copies of them.
            return new EncryptionKey()
            {
                key = this.key,
                iv = this.iv
            };
        }

        public void Dispose()
        {
            if (key != null) {
                key.Initialize();
            }
            if (iv != null) {
                iv.Initialize();
            }
            this.key = this.iv = null;
        }

        public override string ToString()
        {
            // Renders key then IV as hyphenated hex pairs, joined by a colon.
            return string.Format("{0}:{1}", BitConverter.ToString(key), BitConverter.ToString(iv));
        }




        public override int GetHashCode()
        {
            // Contents-based, so keys that are equal under Equals get equal hashes.
            return getArrayHash(key) + getArrayHash(iv);
        }

        private int getArrayHash(byte[] data)
        {
            // Null and empty arrays both hash to 0, matching compareArrays, which treats two nulls
            // as equal.
            if (data == null || data.Length == 0) {
                return 0;
            }
            // FNV-1a over the bytes, followed by shift-add and xor mixing. unchecked lets the
            // multiplications wrap.
            unchecked {
                int res = (int)2166136261;
                for (int i = 0; i < data.Length; i++) {
                    res = (res ^ data[i]) * 16777619;
                }

                res += res << 13;
                res ^= res >> 7;
                res += res << 3;
                res ^= res >> 17;
                res += res << 5;
                return res;
            }
        }

        public override bool Equals(object obj)
        {
            EncryptionKey other = obj as EncryptionKey;
            if (other == null) 
                return false;

            if (!compareArrays(this.key, other.key))
                return false;

            if (!compareArrays(this.iv, other.iv))
                return false;

            return true;
        }

        private bool compareArrays(byte[] mine, byte[] other)
        {
            // Two nulls are equal and one null is not. Otherwise the lengths, then every byte,
            // must match.
            if (mine == null && other == null)
                return true;

            if (mine != null ^ other != null)
                return false;

            if (mine.Length != other.Length)
                return false;

            for (int i = 0; i < mine.Length; i++) {
                if (mine[i] != other[i])
                    return false;
            }

            return true;
        }
    }
}
