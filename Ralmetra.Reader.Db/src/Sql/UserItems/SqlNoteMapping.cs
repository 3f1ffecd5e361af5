/*
 * Loads, lists and deletes notes in the Note table and marks them as synchronised. Every read
 * names the same eight columns and goes through getOne or getList, which build SqlNoteInfo objects
 * from the rows. Sync bookkeeping reuses the base-class modified selector and the after-sync and
 * removal updater commands.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlNoteMapping : SqlAbstractUserItemMapping, INoteMapping
	{
		#region INoteMapping Members

		/// <summary>
		/// Returns null when no note has this id.
		/// </summary>
		public INote GetById(long id)
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "SELECT id, guid, content, version, date_created, last_sync_version, name, removed " +
				" FROM Note WHERE id = :id;";

			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

			return getOne(comm);
		}

		public INote getByGuid(string guid)
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "SELECT id, guid, content, version, date_created, last_sync_version, name, removed " +
				" FROM Note WHERE guid = :guid;";

			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", guid));

			return getOne(comm);
		}

		protected override string TableName
		{
			get { return "Note"; }
		}

		/// <summary>
		/// No extra condition is passed, so the selection is just the base-class modified filter.
		/// </summary>
		public List<INote> Modified
		{
			get
			{
				IDbCommand comm = getModifiedSelector(null);

				return getList(comm);
			}
		}

		/// <summary>
		/// Removes the row outright by guid instead of setting removed.
		/// </summary>
		public void Delete(string guid)
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"DELETE FROM Note
                                 WHERE guid = :id;";
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", guid));
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs the removal updater for the kept guids first and the after-sync updater second, as
		/// two separate commands.
		/// </summary>
		public void setUpToDate(List<string> goodGuids, DateTime now)
		{
			IDbCommand comm = getRemoveAfterSyncUpdater(goodGuids);
			comm.ExecuteNonQuery();
			comm = getAfterSyncUpdater(now);
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Narrows the after-sync updater to one note by appending a WHERE on the guid column. This
		/// only works while the updater text ends without a WHERE of its own.
		/// </summary>
		public void setUpToDate(string guid, DateTime now)
		{
			IDbCommand comm = getAfterSyncUpdater(now);

			comm.CommandText += String.Format(" WHERE {0} = :id", GuidColumnName);
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", guid));
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Purges removed notes that are still at version 1, the version a note is created with.
		/// </summary>
		public void clearLocallyRemoved()
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "DELETE FROM Note WHERE removed = 1 AND version = 1;";
			comm.ExecuteNonQuery();
		}
		#endregion

		/// <summary>
		/// An empty result gives an empty list.
		/// </summary>
		private List<INote> getList(IDbCommand comm)
		{
			List<INote> list = new List<INote>();

			using (IDataReader reader = comm.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Add(new SqlNoteInfo(reader));
				}

				return list;
			}
		}

		/// <summary>
		/// SingleRow limits the read to the first match; null when there is none.
		/// </summary>
		private INote getOne(IDbCommand comm)
		{
			using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleRow))
			{
				if (reader.Read())
				{
					return new SqlNoteInfo(reader);
				}
				return null;
			}
		}

		public IEnumerable<INote> GetAll()
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT id, guid, content, version, date_created, last_sync_version, name, removed " +
				" FROM Note;";

				return getList(comm);
			}
		}
	}
}
