/*
 * A bookmark is a linked item with no text and a length fixed at 1. Saving writes the fragment row
 * and then sets is_bookmark to 1 on it.
 */
using System;
using System.Data;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Sql;
using Ralmetra.Reader.Db.Sql.UserItems;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    class SqlBookmarkInfo : ASqlDocumentLinkedItem, IBookmark
    {

        public override long TextLength
        {
            get { return 1; }
            // Assigned values are discarded, including text_length read by the row constructor.
            set { }
        }

        public override string Text
        {
            get { return null; }
            // Nothing is stored, so save writes null content; a non-empty value is only logged.
            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Log.Warning(this, "setting bookmark text to nonempty value: {0}", value);
                }
            }
        }

        private SqlBookmarkInfo()
        {

        }

        public SqlBookmarkInfo(VersionInfo docVer, String guid)
            : base(docVer, guid)
        {
            
        }

        internal SqlBookmarkInfo(IDataReader reader) : base(reader)
        {

        }

        public override void save()
        {
            // base.save may return without writing an unsaved removed item; Id then stays -1 and
            // this UPDATE matches no row.
            base.save();
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            comm.CommandText = @"UPDATE Text_Fragment
                                 SET is_bookmark = 1
                                 WHERE id = :id;";
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));

            comm.ExecuteNonQuery();
        }
    }
}
