/*
 * Maps one content entry of a document version to a row of the Content table. Entries built from a
 * version start as new and are inserted on their first save. Entries read from a data reader are
 * updated in place. save passes persistChanges as a callback to
 * DocumentCache.updaterOrInsertContent. A row is found by version id plus index, and the index
 * last read from or written to the database is kept apart from Order, so a changed Order can still
 * find its old row.
 */
using System;
using System.Data;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlContentInfo : ContentInfo
    {
        private bool isNew;
        private int dbOrder;

        /// <summary>
        /// A new entry has dbOrder 0 and takes the INSERT branch on its first persist.
        /// </summary>
        internal SqlContentInfo(SqlVersionInfo ver)
        {
            Version = ver;
            isNew = true;
        }

        internal SqlContentInfo(IDataReader reader, VersionInfo ver)
        {
            Version = ver;
            Filename = SqlDatabase.getValue<String>(reader, "filename");
            // dbOrder keeps the stored idx so that a later UPDATE still targets this row after
            // Order is changed.
            dbOrder = Order = SqlDatabase.getValue<int>(reader, "idx");
            Size = SqlDatabase.getValue<int>(reader, "size");
            // A NULL md5hash column gives a null MD5Hash instead of reading DBNull as bytes.
            MD5Hash = reader["md5hash"] != DBNull.Value ? SqlDatabase.getValue<byte[]>(reader, "md5hash") : null;
            // The column holds the enum's integer value, which is cast back to ContentType here.
            ContentType = (ContentType)SqlDatabase.getValue<int>(reader, "content_type");
            DownloadedSize = SqlDatabase.getValue<int>(reader, "downloaded_size");
        }

        public override void save()
        {
            Ralmetra.Reader.Db.Cache.DocumentCache.updaterOrInsertContent(this, persistChanges);
        }

        private void persistChanges()
        {
            using (IDbCommand command = SqlDocDb.Instance.getCommand())
            {
                if (isNew)
                {
                    command.CommandText = @"INSERT INTO Content (id_version, filename, idx, size, md5hash, content_type, downloaded_size)
                                     VALUES (:ver, :file, :order, :size, :hash, :content, :dsize);";
                }
                else
                {
                    // Example: an entry loaded with idx 2 whose Order is now 5 matches idx = 2 and
                    // rewrites that row's idx to 5.
                    command.CommandText = @"UPDATE Content 
                                        SET id_version = :ver, 
                                            filename = :file,
                                            idx = :order,
                                            size = :size,
                                            md5hash = :hash,
                                            content_type = :content,
                                            downloaded_size = :dsize
                                        WHERE id_version = :ver AND idx = :dbOrder;";
                }
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", Version.Id));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":file", Filename));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":order", Order));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":size", Size));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":hash", MD5Hash));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":content", ContentType));
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":dsize", DownloadedSize));
                // Only the UPDATE text refers to :dbOrder; the INSERT text does not use it.
                command.Parameters.Add(SqlDocDb.Instance.getParameter(":dbOrder", dbOrder));
                command.ExecuteNonQuery();
                // After the command runs, the stored index equals Order and later saves take the
                // UPDATE branch; if ExecuteNonQuery throws, neither field changes.
                dbOrder = Order;
                isNew = false;
            }
        }
    }
}
