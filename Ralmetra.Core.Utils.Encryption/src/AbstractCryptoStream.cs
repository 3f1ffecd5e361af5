/*
 * Common base for the encrypting and decrypting stream wrappers. It holds the master key and an
 * optional subscription key, plus the wrapped stream and cipher that the subclasses set in their
 * open overloads. It also supplies a shared UTF-8 decoding helper.
 */
using System.IO;
using System.Text;

namespace Ralmetra.Core.Utils.Encryption
{
    public abstract class AbstractCryptoStream : Stream
    {
        protected EncryptionKey masterKey;
        protected EncryptionKey subscriptionKey;

        protected Stream stream;
        protected Cipher cipher;

        public AbstractCryptoStream(EncryptionKey masterKey) : this(masterKey, null)
        {
        }

        public AbstractCryptoStream(EncryptionKey master, EncryptionKey subscription)
        {
            this.masterKey = master;
            this.subscriptionKey = subscription;
        }

        public abstract void open(string path);
        public abstract void open(string path, Cipher cipher);

        public abstract void open(Stream underlaying);
        public abstract void open(Stream underlaying, Cipher cipher);

        /// <summary>
        /// Null and empty input both give null rather than an empty string, so callers see null for
        /// missing data.
        /// </summary>
        protected static string getStringFromBytes(byte[] buf) 
        {
            if (buf == null || buf.Length == 0) {
                return null;
            }

            return Encoding.UTF8.GetString(buf);
        }
    }
}
