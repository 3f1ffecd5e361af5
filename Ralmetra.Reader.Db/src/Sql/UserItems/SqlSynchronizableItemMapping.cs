/*
 * Builds sync SQL for a table that a subclass names: selecting modified rows, deleting removed
 * rows after a sync, marking every row as synced, and reading query results into a list. Column
 * names default to version, guid and "*" and can be overridden.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    public abstract class SqlSynchronizableItemMapping
    {
        protected abstract string TableName { get; }
        private const string DEFAULT_EDIT_TIME_STRING = "1";



        /// <summary>
        /// Selects rows with edit time above 0, leaving out rows that are removed and never synced
        /// (edit time 1). The fourth slot is appended verbatim.
        /// </summary>
        const string SQL_MODIFIED = "SELECT {0} FROM {1} WHERE {2} > 0 AND (removed = 0 OR {2} != 1) {3};";

        protected IDbCommand getModifiedSelector(string additionalConditions)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            comm.CommandText = String.Format(SQL_MODIFIED, FieldNames, TableName, EditTimeColumnName, 
                (additionalConditions == null ? String.Empty : additionalConditions));
            return comm;
        }

        protected IDbCommand getRemoveAfterSyncUpdater(List<string> ids)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();

            string cond = string.Empty;

            if(ids.Any())
            {
                // For example, ids ["a","b"] give "and guid not in (  :keep0,  :keep1) " with the
                // values bound as parameters; the Remove call below trims the trailing ", ".
                StringBuilder sb = new StringBuilder(String.Format("and {0} not in ( ", GuidColumnName));
                int index = 0;
                foreach (string id in ids)
                {
                    string paramName = ":keep" + index++;
                    sb.Append(String.Format(" {0}, ", paramName));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(paramName, id));
                }
                sb.Remove(sb.Length - 2, 2);
                sb.Append(") ");
                cond = sb.ToString();
            }

            // With an empty list there is no condition, so every removed row in the table is
            // deleted.
            comm.CommandText += String.Format("DELETE FROM {0} WHERE removed = 1 {1};", TableName, cond);
            return comm;
        }

        protected IDbCommand getAfterSyncUpdater(DateTime syncDate)
        {
            IDbCommand comm = SqlDocDb.Instance.getCommand();
            // There is no WHERE clause, so every row in the table is cleared of removal and edit
            // state and stamped with the sync time.
            comm.CommandText = String.Format("UPDATE {0} SET removed = 0, {1} = 0, last_sync_version = :date", 
                TableName, EditTimeColumnName);
            comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", syncDate.Ticks / TimeSpan.TicksPerMillisecond));
            return comm;
        }

        protected virtual string EditTimeColumnName
        {
           get { return "version";}
        }

        protected virtual string FieldNames
        {
            get { return "*"; }
        }

        protected virtual string GuidColumnName
        {
            get { return "guid"; }
        }

        protected List<T> GetList<T>(IDbCommand comm, Func<IDataReader, T> funcReader)
        {
            List<T> retVal = new List<T>();

            // The using block disposes the reader even if funcReader throws.
            using (IDataReader reader = comm.ExecuteReader())
            {
                while (reader.Read())
                {
                    retVal.Add(funcReader(reader));
                }
            }

            return retVal;
        }
    }
}
