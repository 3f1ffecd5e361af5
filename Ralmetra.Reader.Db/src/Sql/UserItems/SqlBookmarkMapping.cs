/*
 * Reads bookmarks from Text_Fragment, a table that also holds other fragments, so every query here
 * keeps only rows with is_bookmark set. Queries are built from the base mapping's column and table
 * names or its selectors. getList and getOne turn the reader rows into SqlBookmarkInfo objects.
 * The setUpToDate overloads run the base mapping's post-sync update commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	///<summary>
	///Mapping of table Text_Fragment
	///Text_Fragment is table of activities(Bookmarks and Quotations) added by user to document.
	///</summary>
	internal class SqlBookmarkMapping : ASqlDocumentLinkedItemMapping, IBookmarkMapping
	{
        /// <summary>
        /// The caller appends the WHERE clause.
        /// </summary>
        private string sqlSelect
        {
            get { return "SELECT " + FieldNames + " FROM " + TableName; }
        }

        #region IBookmarkMapping Members

        /// <summary>
        /// Removed bookmarks are included because no removed filter is applied.
        /// </summary>
        public IEnumerable<IBookmark> GetAll()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = sqlSelect
                    + " WHERE is_bookmark = 1;";
                return getList(comm);
            }
        }

		/// <summary>
		/// Return Bookmark info using unique part only
		/// </summary>
		public IBookmark getById(long id)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = sqlSelect
					+ " WHERE id = :id AND is_bookmark = 1;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));
				return getOne(comm);
			}
		}

		/// <summary>
		/// Return Bookmark info using unique part only: Guid
		/// </summary>
		public IBookmark getByGuid(string guid)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = sqlSelect
					+ " WHERE guid = :guid AND is_bookmark = 1;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", guid));
				return getOne(comm);
			}
		}

        /// <summary>
        /// Matches only live bookmarks of the version; ver must not be null, since its Id is read.
        /// </summary>
        public IBookmark getVersionBookmarkByName(VersionInfo ver, string name)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = sqlSelect
                    + " WHERE is_bookmark = 1 AND id_version = :ver AND name = :name AND removed = 0;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", name));
				return getOne(comm);
            }
        }

        public bool exists(VersionInfo ver, string name)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText =
                                  @"SELECT Count(id)
                                    FROM Text_Fragment 
                                    WHERE is_bookmark = 1 AND name = :name AND removed = 0 AND id_version = :ver;";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", name));
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));
                // Returns true only when exactly one live bookmark has the name, so zero or two
                // matches both give false.
                return SqlDatabase.getValue<int>(comm.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Narrows the base class's modified-row selector to bookmarks.
        /// </summary>
        public List<IBookmark> Modified
        {
            get
            {
                IDbCommand comm = getModifiedSelector(
                    "AND is_bookmark = 1;"
                );
                return getList(comm);
            }
        }

        /// <summary>
        /// Returns default bookmark name for given version
        /// </summary>
        ///<param name="ver">Version info object</param>
        public string getDefaultBookmarkName(VersionInfo ver)
        {
            if (ver == null)
            {
                return null;
            }
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"SELECT count(id)
                                 FROM Text_Fragment
                                 WHERE is_bookmark = 1
                                   AND id_version = :id AND removed = 0";
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", ver.Id));
                int noOfUserBookmarks = SqlDatabase.getValue<int>(comm.ExecuteScalar());
                return string.Format("{0} {1}", ver.DocumentName, noOfUserBookmarks + 1);

            }
        }

        /// <summary>
        /// The removal update for the listed guids runs first, then the general after-sync update.
        /// </summary>
        public void setUpToDate(List<string> goodGuids, DateTime now)
        {
            using(IDbCommand comm = getRemoveAfterSyncUpdater(goodGuids))
			{
                comm.ExecuteNonQuery();
            }
            using (IDbCommand comm = getAfterSyncUpdater(now))
            {
                comm.ExecuteNonQuery();
            }
        }
        
        public void setUpToDate(string guid, DateTime now)
        {
            using (IDbCommand comm = getAfterSyncUpdater(now))
            {
                // The appended clause limits the after-sync update to the row whose guid column
                // matches.
                comm.CommandText += String.Format(" WHERE {0} = :id", GuidColumnName);
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", guid));
                comm.ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// The reader is disposed before the list is returned; an empty result gives an empty list.
        /// </summary>
        private List<IBookmark> getList(IDbCommand comm)
        {
            List<IBookmark> items = new List<IBookmark>();
            using (IDataReader rdr = comm.ExecuteReader())
            {
                while (rdr.Read())
                {
                    items.Add(new SqlBookmarkInfo(rdr));
                }
            }
            return items;
        }

        /// <summary>
        /// Only the first row is read; null means no match.
        /// </summary>
        private IBookmark getOne(IDbCommand comm)
        {
            using (IDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (rdr.Read())
                {
                    return new SqlBookmarkInfo(rdr);
                }
            }
            return null;
        }
    }
}
