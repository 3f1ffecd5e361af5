/*
 * Reads quotes from Text_Fragment, keeping only rows with is_bookmark = 0 so that bookmarks stored
 * in the same table never come back as quotes. Each query names fourteen columns and hands the
 * rows to SqlQuoteInfo's reader constructor through the shared getOne and getList helpers.
 */
using System.Collections.Generic;
using System.Data;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlQuoteMapping : ASqlDocumentLinkedItemMapping, IQuoteMapping
	{
		#region IQuoteMapping Members

		/// <summary>
		/// A bookmark row with this id yields null, the same as a missing id.
		/// </summary>
		public IQuote GetById(long id)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT id, guid, content, version, date_created, last_sync_version, name, removed , description, text_start, text_length, is_bookmark, id_version, sync_to_face FROM " +
				"Text_Fragment WHERE " +
				"id = :id AND is_bookmark = 0;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

				return getOne(comm);
			}
		}

		/// <summary>
		/// Same filter as GetById, applied to the guid.
		/// </summary>
		public IQuote getByGuid(string guid)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT id, guid, content, version, date_created, last_sync_version, name, removed , description, text_start, text_length, is_bookmark, id_version, sync_to_face FROM " +
				"Text_Fragment WHERE " +
				"guid = :guid AND is_bookmark = 0;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", guid));

				return getOne(comm);
			}
		}

		/// <summary>
		/// The bookmark filter reaches the base-class modified selector as extra condition text.
		/// </summary>
		public List<IQuote> Modified
		{
			get
			{
				using (IDbCommand comm = getModifiedSelector("AND is_bookmark = 0"))
				{
					return getList(comm);
				}
			}
		}

		#endregion

		private List<IQuote> getList(IDbCommand comm)
		{
			List<IQuote> list = new List<IQuote>();

			using (IDataReader reader = comm.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(new SqlQuoteInfo(reader));
				}
			}

			return list;
		}

		/// <summary>
		/// SingleRow keeps only the first match; null when there is none.
		/// </summary>
		private SqlQuoteInfo getOne(IDbCommand comm)
		{
			using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleRow))
			{
				if (reader.Read())
				{
					return new SqlQuoteInfo(reader);
				}
			}

			return null;
		}
		#region IQuoteMapping Members


		/// <summary>
		/// Every non-bookmark fragment; an empty table gives an empty list.
		/// </summary>
		public IEnumerable<IQuote> GetAll()
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT id, guid, content, version, date_created, last_sync_version, name, removed , description, text_start, text_length, is_bookmark, id_version, sync_to_face FROM " +
				"Text_Fragment WHERE is_bookmark = 0;";

				return getList(comm);
			}
		}

		#endregion
	}
}
