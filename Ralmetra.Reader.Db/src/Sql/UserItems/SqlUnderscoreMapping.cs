/*
 * Queries and deletes underscores in the Underscore table, building each result with
 * SqlUnderscoreInfo's row constructor through getList or getOne. It runs its own commands rather
 * than going through a base mapping. Lookups by document go through the document's latest version.
 */
using System.Collections.Generic;
using System.Data;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlUnderscoreMapping : IUnderscoreMapping
	{
		#region IUnderscoreMapping Members

		public List<IUnderscore> All
		{
			get
			{
				using (IDbCommand comm = SqlDocDb.Instance.getCommand())
				{
					comm.CommandText = "SELECT * FROM Underscore";

					return  getList(comm);
				}
			}
		}

		public IUnderscore getById(long id)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM Underscore WHERE id = :id";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

				return getOne(comm);		
			}
		}

		public IUnderscore getByGuid(string guid)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM Underscore WHERE guid = :guid";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", guid));

				return getOne(comm);
			}
		}

		/// <summary>
		/// Uses the document's LatestVersion, so underscores on older versions are not returned.
		/// </summary>
		public List<IUnderscore> getFromPage(DocumentInfo doc, long pageStart, long pageSize)
		{
			return getFromPage(doc.LatestVersion, pageStart, pageSize);
		}

		/// <summary>
		/// Matches on text_start only, inclusive at both ends of the range pageStart to pageStart +
		/// pageSize. With pageStart 1000 and pageSize 500 it returns underscores starting from 1000
		/// through 1500. An underscore starting at 1500 therefore also appears on the page that
		/// begins there. One starting before 1000 is left out even if it runs into the page.
		/// </summary>
		public List<IUnderscore> getFromPage(VersionInfo ver, long pageStart, long pageSize)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM Underscore\r\n" +
								 "WHERE id_version = :ver\r\n" +
								   "AND text_start >= :start\r\n" +
								   "AND text_start <= :end";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", pageStart));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":end", pageStart + pageSize));

				return getList(comm);
			}
		}

		/// <summary>
		/// Like the page overload, this reads only the latest version.
		/// </summary>
		public List<IUnderscore> getDocumentUnderscores(DocumentInfo doc)
		{
			return getDocumentVersionUnderscores(doc.LatestVersion);
		}

		public List<IUnderscore> getDocumentVersionUnderscores(VersionInfo ver)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM Underscore\r\n" +
								 "WHERE id_version = :ver;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", ver.Id));

				return getList(comm);
			}
		}

		/// <summary>
		/// Deletes the row itself rather than setting removed.
		/// </summary>
		public void delete(long id)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"DELETE FROM Underscore
                                 WHERE id = :id;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));
				comm.ExecuteNonQuery();
			}
		}

		#endregion

		/// <summary>
		/// An empty result gives an empty list.
		/// </summary>
		private List<IUnderscore> getList(IDbCommand comm)
		{
			List<IUnderscore> list = new List<IUnderscore>();

			using (IDataReader reader = comm.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(new SqlUnderscoreInfo(reader));
				}
			}
			return list;
		}

		/// <summary>
		/// SingleRow reads the first match only; null when the query finds none.
		/// </summary>
		private SqlUnderscoreInfo getOne(IDbCommand comm)
		{
			using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleRow))
			{
				if (reader.Read())
				{
					return new SqlUnderscoreInfo(reader);
				}
			}

			return null;
		}
	}
}
