/*
 * Holds the encryption key and IV of one document and stores them in the Store table of KeyStore,
 * where every column value passes through KeyStore's encryption. The reader constructor decrypts a
 * row in the form that save writes, and Dispose releases the key data.
 */
using System;
using System.Data;
using System.Security.Cryptography;

using Ralmetra.Core.Utils.Encryption;
using Mono.Data.Sqlite;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.Encrypted;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDocumentKey : DocumentKey
    {
        internal SqlDocumentKey()
        {

        }

        internal SqlDocumentKey(IDataReader reader)
        {
            DocumentId = KeyStore.getEncryptedValue<long>(reader["id_doc"]);
            // The key and IV are decrypted from the stored byte arrays and placed into the
            // existing Key object.
            Key.key = KeyStore.Decrypt((byte[])reader["key"]);
            Key.iv = KeyStore.Decrypt((byte[])reader["iv"]);
        }

        public override void save()
        {
            using (IDbCommand comm = KeyStore.Instance.getCommand())
            {
                comm.CommandText = string.Format(@"REPLACE INTO {0}({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}) 
										VALUES (:docVal, :kVal, :iVal, :dVal, :eVal, :pVal, :sVal, :sdVal);", "Store", "id_doc", "key", "iv", "drm", "id_epub", "pass", "secret", "seed");

                // The document id is stored as the encrypted form of its decimal string, which is
                // the same form SqlDocumentKeyMapping uses to find and delete the row.
                comm.Parameters.Add(KeyStore.Instance.getParameter(":docVal", KeyStore.EncryptString(DocumentId.ToString())));
                comm.Parameters.Add(KeyStore.Instance.getParameter(":kVal", KeyStore.Encrypt(Key.key)));
                comm.Parameters.Add(KeyStore.Instance.getParameter(":iVal", KeyStore.Encrypt(Key.iv)));

                // The five remaining columns each receive eight freshly generated random bytes,
                // encrypted, and the single buffer is refilled before every parameter.
                Random rnd = new Random();
                Byte[] aux = new Byte[8];
                rnd.NextBytes(aux);
                comm.Parameters.Add(KeyStore.Instance.getParameter(":dVal", KeyStore.Encrypt(aux)));
                rnd.NextBytes(aux);
                comm.Parameters.Add(KeyStore.Instance.getParameter(":eVal", KeyStore.Encrypt(aux)));
                rnd.NextBytes(aux);
                comm.Parameters.Add(KeyStore.Instance.getParameter(":pVal", KeyStore.Encrypt(aux)));
                rnd.NextBytes(aux);
                comm.Parameters.Add(KeyStore.Instance.getParameter(":sVal", KeyStore.Encrypt(aux)));
                rnd.NextBytes(aux);
                comm.Parameters.Add(KeyStore.Instance.getParameter(":sdVal", KeyStore.Encrypt(aux)));

                comm.ExecuteNonQuery();
            }
        }

        public override void Dispose()
        {
            if (Key != null)
            {
                Key.key.Initialize();
                Key.iv.Initialize();
            }
            // Key is set to null afterwards, so the object no longer exposes key data.
            Key = null;
        }
    }
}
