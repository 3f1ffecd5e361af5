/*
 * Base for Text_Fragment rows that are tied to a document version, such as bookmarks. Rows are
 * read by position in TEXT_FRAGMENT_FIELD_ORDER, which extends the user item columns with the text
 * range, version id and sync flag. A row may carry four more joined document columns. New ids come
 * from a static counter seeded from MAX(id) on first use of the type. Document version, id, title
 * and author come from the joined columns when present, and otherwise from a VersionInfo fetched
 * lazily. save writes the row with REPLACE INTO.
 */
using System;
using System.Data;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Sql;
using Ralmetra.Reader.Db.Sql.UserItems;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    abstract class ASqlDocumentLinkedItem : ASqlUserItem
    {
        /// <summary>
        /// The first eight names match ASqlUserItem.SELECT_FIELD_ORDER, at indexes 0 to 7. Then
        /// come description 8, text_start 9, text_length 10, is_bookmark 11, id_version 12 and
        /// sync_to_face 13, which the row constructor reads by these indexes.
        /// </summary>
        internal const string TEXT_FRAGMENT_FIELD_ORDER = "id, guid, content, version, date_created, last_sync_version, name, removed , description, text_start, text_length, is_bookmark, id_version, sync_to_face "; 

        protected long verId;
        protected VersionInfo docVer;

        /// <summary>
        /// These four are filled only when the row has more than 14 columns; while null, the
        /// getters below fall back to DocumentVersion.
        /// </summary>
        protected long? version;
        protected string author;
        protected string title;
        protected long? docId;

        static readonly object idLock = new object();
        static long nextId;

        /// <summary>
        /// Runs once, before the type is first used, and queries the database. For example, MAX(id)
        /// 41 seeds 42, and an empty table (NULL) seeds 1.
        /// </summary>
        static ASqlDocumentLinkedItem()
        {
            using (IDbCommand idComm = SqlDocDb.Instance.getCommand())
            {
                idComm.CommandText = "SELECT MAX(id) FROM Text_Fragment;";
                long? maxId = SqlDatabase.getValueNullable<long>(idComm.ExecuteScalar());
                if (maxId != null)
                {
                    nextId = (long)maxId + 1;
                }
                else
                {
                    nextId = 1;
                }
            }
        }

        private static long NextId
        {
            get
            {
                lock (idLock)
                {
                    // Post-increment under the lock, so concurrent callers each get a different
                    // value: the current one, with the counter then advanced.
                    return nextId++;
                }
            }
        }

        public VersionInfo.EpubPosition Position
        {
            get
            {
                // The position is decoded from TextStart, not stored separately.
                return VersionInfo.decodePosition(this.TextStart);
            }
        }


        public long TextStart
        {
            get;
            set;
        }

        public virtual long TextLength
        {
            get;
            set;
        }

        public bool SyncWithFacebook
        {
            get;
            set;
        }

        public String Description
        {
            // Both accessors throw; save always writes null to the description column.
            get { throw new Exception("deprecated"); }
            set { throw new Exception("deprecated"); }
        }

        public bool IsInManual
        {
            get 
            {
                return false;
            }
        }

        public long DocVersionId
        {
            get { return verId; }
        }

        public VersionInfo DocumentVersion
        {
            get
            {
                // Fetched on first access with only the listed fields, then cached. The setter
                // below overrides the cache.
                if (docVer == null)
                {
                    docVer = VersionInfo.getById(verId, Retrieval.ID | Retrieval.DOCUMENT_ID | Retrieval.VERSION | Retrieval.AUTHOR | Retrieval.TITLE);
                }
                return docVer;
            }
            set 
            {
                docVer = value;
                // verId is kept in step with the assigned version; a null value throws here.
                verId = value.Id;
            }
        }

        public DocumentInfo Document
        {
            get { return DocumentVersion.Document; }
        }

        public long DocVersion
        {
            get 
            {
                if (version != null)
                {
                    return (long)version;
                }
                return DocumentVersion.Version;
            }
        }

        public string DocAuthor
        {
            get 
            {
                if (author != null)
                {
                    return author;
                }
                return DocumentVersion.DocumentAuthor;
            }
        }

        public string DocTitle
        {
            get 
            {
                if (title != null)
                {
                    return title;
                }
                return DocumentVersion.DocumentName;
            }
        }

        public long DocId
        {
            get 
            {
                if (docId != null)
                {
                    return (long)docId;
                }
                return DocumentVersion.DocumentId;
            }
        }

        protected ASqlDocumentLinkedItem()
            : base()
        {

        }

        protected ASqlDocumentLinkedItem(IDataReader row)
            : base(row)
        {
            TextStart = SqlDatabase.getValue<long>(row[9]);
            TextLength = SqlDatabase.getValue<long>(row[10]);

            SyncWithFacebook = SqlDatabase.getValue<bool>(row[13]);
            verId = SqlDatabase.getValue<long>(row[12]);

            // Extra columns are expected in this order: 14 version, 15 document id, 16 title, 17
            // author.
            if (row.FieldCount > 14)
            {
                version = SqlDatabase.getValue<long>(row[14]);
                docId = SqlDatabase.getValue<long>(row[15]);
                title = SqlDatabase.getValue<string>(row[16]);
                author = SqlDatabase.getValue<string>(row[17]);
            }
        }


        public ASqlDocumentLinkedItem(string guid) : base(guid)
        {
        }

        public ASqlDocumentLinkedItem(VersionInfo ver, string guid)
            : base(guid)
        {
            DocumentVersion = ver;
        }

        public override void save()
        {
            // Id -1 marks an item not yet stored. Such an item that is already removed is never
            // written; otherwise it takes the next id.
            if (Id == -1)
            {
                if (IsRemoved)
                {
                    return;
                }
                Id = NextId;
            }
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            // REPLACE INTO deletes any conflicting row and inserts a new one. is_bookmark is not
            // in the column list, so the new row takes the column's default, and
            // SqlBookmarkInfo.save sets it again afterwards.
            comm.CommandText = @"REPLACE INTO 
                                 Text_Fragment (id, name, version, last_sync_version, 
                                               text_start, text_length, content, id_version, description, guid, date_created, sync_to_face, removed)
                                 VALUES (:id, :name, :ver, :last,
                                              :start, :len, :txt, :verId, :desc, :g, :created, :face, :rem);";

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", Name));
            // EditTime is stored in the version column, which the mappings use as the edit-time
            // column.
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", EditTime));

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", TextStart));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":len", TextLength));

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":txt", Text));

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":verId", verId));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":last", LastSyncMillis));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":desc", null));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":g", Guid));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":created", CreationDate));
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":face", SyncWithFacebook));

            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":rem", IsRemoved));
            comm.ExecuteNonQuery();
        }
    }
}
