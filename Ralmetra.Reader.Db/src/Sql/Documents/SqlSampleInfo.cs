/*
 * Holds one Sample row, which links a sample's version id and document id to the id and version of
 * the full book. The row constructor reads those four columns. save() issues a plain INSERT of the
 * four values and never updates an existing row.
 */
using System;
using System.Data;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Informacje o fragmencie tekstu
    /// </summary>
    class SqlSampleInfo : SampleInfo
    {
        #region Ctors

        /// <summary>
        /// Tworzenie pustej wersji
        /// </summary>
        /// <param name="verId">Id próbki</param>
        internal SqlSampleInfo(Int64 verId, Int64 docId)
        {
            // The version id is also the Sample row's key: save() writes VersionId into the id
            // column.
            this.VersionId = verId;
            this.DocId = docId;
        }

        /// <summary>
        /// Tworzenie próbki z pobraniem parametrów
        /// </summary>
        /// <param name="row">Wiersz z danymi</param>
        internal SqlSampleInfo(IDataReader row)
        {
            // The id column fills VersionId, mirroring save(), which stores VersionId as id.
            this.VersionId = SqlDatabase.getValue<Int64>(row["id"]);
            this.DocId = SqlDatabase.getValue<Int64>(row["id_doc"]);

            // full_doc_id and full_version are the columns SqlSampleMapping filters on to find a
            // book's samples.
            this.FullBookId = SqlDatabase.getValue<Int64>(row["full_doc_id"]);
            this.FullBookVersion = SqlDatabase.getValue<Int64>(row["full_version"]);
        }

        #endregion Ctors

        #region Methods

        /// <summary>
        /// Zapis próbki w bazie
        /// </summary>
        public override void save()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = "INSERT INTO Sample(id, id_doc, full_doc_id, full_version) VALUES(:id, :doc, :fullId, :fullVer)";

                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", this.VersionId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":doc", this.DocId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":fullId", this.FullBookId));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":fullVer", this.FullBookVersion));

                comm.ExecuteNonQuery();
            }
        }
        #endregion Methods
    }
}
