/*
 * Looks up and deletes document keys in the KeyStore Store table. Rows are matched by the
 * encrypted string form of the document id, as written by SqlDocumentKey.save.
 */
using System.Data;

using Ralmetra.Core.Utils.Encryption;
using Mono.Data.Sqlite;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.Encrypted;
using Ralmetra.Reader.Db.Sql.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlDocumentKeyMapping : IDocumentKeyMapping
    {
        public DocumentKey KeyForDocumentId(long id)
        {
            // Without activation, no key is returned and the store is not queried.
            if (!Config.Instance.IsActivated)
                return null;

            using (IDbCommand comm = KeyStore.Instance.getCommand())
            {
                comm.CommandText = "SELECT * FROM Store WHERE id_doc = :doc;";
                // A match is found only if EncryptString produces the same bytes for this id as it
                // did when the row was saved.
                comm.Parameters.Add(KeyStore.Instance.getParameter(":doc", KeyStore.EncryptString(id.ToString())));

                using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read())
                        return null;

                    return new SqlDocumentKey(reader);
                }
            }
        }

        public DocumentKey KeyForDocument(DocumentInfo doc)
        {
            // A null document gives null.
            if (doc != null)
                return KeyForDocumentId(doc.Id);

            return null;
        }

        public void delete(long id)
        {
            using (IDbCommand comm = KeyStore.Instance.getCommand())
            {
                comm.CommandText = "DELETE FROM Store WHERE id_doc = :doc;";
                comm.Parameters.Add(KeyStore.Instance.getParameter(":doc", KeyStore.EncryptString(id.ToString())));

                comm.ExecuteNonQuery();
            }
        }
    }
}
