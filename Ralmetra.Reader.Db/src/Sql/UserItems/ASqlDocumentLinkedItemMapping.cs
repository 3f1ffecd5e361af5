/*
 * Text_Fragment helpers that select with the linked item field order. get dispatches to the
 * bookmark or quote mapping according to the isBookmark flag.
 */
using System.Data;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    public class ASqlDocumentLinkedItemMapping : SqlAbstractUserItemMapping, IDocumentLinkedItemMapping
    {
        protected override string FieldNames
        {
            get
            {
                return ASqlDocumentLinkedItem.TEXT_FRAGMENT_FIELD_ORDER;
            }
        }

        #region IDocumentLinkedItemMapping Members


        public void clearLocallyRemoved()
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            // version holds the edit time, and 1 is the value for an item never synced. These rows
            // were created and removed locally without ever being synced.
            comm.CommandText = "DELETE FROM Text_Fragment WHERE removed = 1 AND version = 1;";
            comm.ExecuteNonQuery();
        }

        public IDocumentLinkedItem get(long id, bool isBookmark)
        {
            if (isBookmark)
            {
                return new SqlBookmarkMapping().getById(id);
            }
            return new SqlQuoteMapping().GetById(id);
        }

        public void Delete(string guid)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            // Deletes by guid whatever the row's removed or sync state.
            comm.CommandText = @"DELETE FROM Text_Fragment WHERE guid = :guid";
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", guid));
            comm.ExecuteNonQuery();
        }

        #endregion
    }
}
