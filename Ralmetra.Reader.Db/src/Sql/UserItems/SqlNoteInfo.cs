/*
 * Represents a note row in the Note table, with ids allocated in process from a counter seeded
 * from that table. The static constructor reads MAX(id) once, so the first new note gets the next
 * free id, or 1 on an empty table. save draws from the counter only for notes whose Id is still
 * -1.
 */
using System;
using System.Data;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlNoteInfo : ASqlUserItem, INote
	{
		private static readonly object idLock = new object();
		private static long nextId;

		static SqlNoteInfo()
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "SELECT MAX(id) FROM Note;";
			long? id = SqlDatabase.getValueNullable<long>(comm.ExecuteScalar());
			if (id != null) nextId = id.Value + 1;
			else nextId = 1;
		}

		/// <summary>
		/// Hands out each value once under idLock, so concurrent saves in this process never share
		/// an id.
		/// </summary>
		private static long NextId
		{
			get 
			{
				lock(idLock)
				{
					return nextId++;
				}
			}
		}

		/// <summary>
		/// New notes start with Id -1, which save replaces, and version 1, the value
		/// clearLocallyRemoved matches.
		/// </summary>
		public SqlNoteInfo(string guid):base(guid)
		{
			Id = -1;
			EditTime = 1;
			CreationDate = DateTime.Now;
			Guid = guid;
		}

		public SqlNoteInfo(IDataReader row)
			: base(row)
		{
		}
		
		#region INote Members


		/// <summary>
		/// REPLACE INTO overwrites a row with the same key, so one statement covers both the first
		/// insert and later saves of an existing note.
		/// </summary>
		public override void save()
		{
			if (Id == -1)
				Id = NextId;

			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"REPLACE INTO Note (id, version, content, last_sync_version, date_created, guid, name, removed)
                                 VALUES (:id, :ver, :txt, :last, :date, :guid, :name, :removed);";

			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", EditTime));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":txt", Text));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":last", LastSyncMillis));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", CreationDate));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":guid", Guid));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", Name));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":removed", IsRemoved));
		   
			comm.ExecuteNonQuery();
		}

		#endregion
	}
}
