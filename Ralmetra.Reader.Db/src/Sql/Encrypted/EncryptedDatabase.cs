/*
 * Base database that keeps its values encrypted and its names hashed. The value getters read a
 * column as bytes, decrypt them to a string with the key and IV from the password provider, and
 * then convert that string with the base class's getValue or getValueNullable. Every crypto helper
 * reads Password and Iv from the provider again on each call, so a change to the provider's
 * components takes effect on the next operation. The provider's first component is also passed to
 * the base constructor.
 */
using System;
using System.Text;
using Ralmetra.Core.Utils.Encryption;
using System.Data;

namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    public abstract class EncryptedDatabase : SqlDatabase
    {
        public Nullable<T> getValueNullableEncrypted<T>(IDataReader reader, string column)
            where T : struct
        {            
            byte[] val = null;
            val = getValue<byte[]>(reader, column);
            return getValueNullable<T>(decryptString(val));
        }

        /// <summary>
        /// Unlike the reader overload, a null byte value returns null here before any decryption is
        /// tried.
        /// </summary>
        public Nullable<T> getValueNullableEncrypted<T>(object result)
                    where T : struct
        {
            byte[] val = null;
            val = getValue<byte[]>(result);
            if (val == null)
                return null;

            return getValueNullable<T>(decryptString(val));
        }

        public T getValueEncrypted<T>(IDataReader reader, string column)
        {
            byte[] val = null;
            val = getValue<byte[]>(reader, column);
            return getValue<T>(decryptString(val));
        }

        public T getValueEncrypted<T>(object result)
        {
            byte[] val = null;
            // With as, any result that is not a byte array reaches decryptString as null.
            val = result as byte[];
            String str = decryptString(val);
            // When bytes are requested, the decrypted text is turned back into ASCII bytes, so any
            // char above 127 becomes '?'.
            if (typeof(T).Equals(typeof(byte[])))
                return getValue<T>(Encoding.ASCII.GetBytes(str));
            return getValue<T>(str);
        }

        IPasswordProvider passProvider;

        internal virtual byte[] Password {
            get { return passProvider.ComponentOne; }
        }

        internal virtual byte[] Iv
        {
            get { return passProvider.ComponentTwo; }
        }

        public EncryptedDatabase(string path, IPasswordProvider pp)
            : base(path, pp.ComponentOne)
        {
            passProvider = pp;
        }

        /// <summary>
        /// KeyStore.createDb names its schema with hashString and PassProvider.InitOne, which is
        /// the same provider's first component, so names hashed here match the stored table and
        /// columns.
        /// </summary>
        protected internal string hashColumnName(string column)
        {            
            byte[] p = Password;
            string hashedColumn = EncryptingStream.hashString(column, p);
            p.Initialize();
            return hashedColumn;
        }

        protected internal byte[] encryptString(string s)
        {
            byte[] p = Password;
            byte[] v = Iv;
            byte[] encrypted = EncryptingStream.EncryptString(s, p, v);
            p.Initialize();
            v.Initialize();
            return encrypted;
        }

        protected internal string decryptString(byte[] val)
        {
            byte[] p = Password;
            byte[] v = Iv;
            string s = DecryptingStream.DecryptString(val, p, v);
            p.Initialize();
            v.Initialize();
            return s;
        }

        protected internal byte[] encrypt(byte[] b)
        {
            byte[] p = Password;
            byte[] v = Iv;
            byte[] encrypted = EncryptingStream.Encrypt(b, p, v);
            p.Initialize();
            v.Initialize();
            return encrypted;
        }

        protected internal byte[] decrypt(byte[] val)
        {
            byte[] p = Password;
            byte[] v = Iv;
            byte[] decrypted = DecryptingStream.Decrypt(val, p, v);
            p.Initialize();
            v.Initialize();
            return decrypted;
        }
    }
}
