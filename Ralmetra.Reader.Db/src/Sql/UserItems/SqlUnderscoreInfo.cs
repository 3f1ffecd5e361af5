/*
 * Represents an underscore: a marked span of a document version, stored in the Underscore table by
 * start and length. Like notes, it allocates ids from a process-wide counter seeded once from
 * MAX(id). save writes the whole row with REPLACE INTO. An underscore carries no name and no text.
 */
using System;
using System.Data;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlUnderscoreInfo : ASqlDocumentLinkedItem, IUnderscore
	{
		private static readonly object idLock = new object();
		private static long nextId;

		/// <summary>
		/// Runs once per process, so ids stay unique only while this process is the one adding
		/// underscores.
		/// </summary>
		static SqlUnderscoreInfo()
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "SELECT MAX(id) FROM Underscore;";
			long? id = SqlDatabase.getValueNullable<long>(comm.ExecuteScalar());
			if (id != null) nextId = id.Value + 1;
			else nextId = 1;
		}

		/// <summary>
		/// Each value is handed out once under idLock; an empty table starts the counter at 1.
		/// </summary>
		private static long NextId
		{
			get
			{
				lock (idLock)
				{
					return nextId++;
				}
			}
		}

		public SqlUnderscoreInfo(VersionInfo ver, string guid):base(ver, guid)
		{
		}

		/// <summary>
		/// Reads only id, text_start, text_length, id_version, guid and removed. The document
		/// version is fetched with VersionInfo.getById for each row built.
		/// </summary>
		internal SqlUnderscoreInfo(IDataReader row)
		{
			Id = SqlDatabase.getValue<long>(row["id"]);
			TextStart = SqlDatabase.getValue<long>(row["text_start"]);
			TextLength = SqlDatabase.getValue<long>(row["text_length"]);
			DocumentVersion = VersionInfo.getById(SqlDatabase.getValue<long>(row["id_version"]));
			Guid = SqlDatabase.getValue<string>(row["guid"]);
			removed = SqlDatabase.getValue<bool>(row["removed"]);
		}

		#region IUnderscore Members

		/// <summary>
		/// Reads give null, and assignments are dropped with a warning for nonempty values.
		/// </summary>
		public override string Name
		{
			get
			{
				return null;
			}
			set
			{
				if(!String.IsNullOrEmpty(value))
					Log.Warning(this, "setting underscore name to nonempty value: {0}", value);
			}
		}

		/// <summary>
		/// Underscores hold no text: both accessors throw NotSupportedException, so callers must
		/// not touch Text.
		/// </summary>
		public override string Text
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// An Id of -1 marks an unsaved underscore and gets the next counter value; REPLACE INTO
		/// then covers insert and update alike.
		/// </summary>
		public override void save()
		{
			if (Id == -1)
				Id = NextId;

			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"REPLACE INTO Underscore (id, text_start, text_length, id_version, guid, removed)
                                 VALUES (:id, :start, :len, :ver, :g, :rem);";

			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":start", TextStart));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":len", TextLength));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", docVer.Id));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":g", Guid));
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":rem", IsRemoved));

			comm.ExecuteNonQuery();
		}


		#endregion
	}
}
