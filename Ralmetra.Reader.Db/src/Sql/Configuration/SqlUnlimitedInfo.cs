/*
 * Maps one row of the UnlimitedLog table to an unlimited-subscription record and writes it back. A
 * row loads through the reader constructor, and a fresh record comes from the key-only
 * constructor. Save builds a single INSERT or UPDATE from the same ordered column list, with the
 * hash added last. After an INSERT, updateIdFromDb reads back the database id and clears isNew, so
 * the next Save issues an UPDATE.
 */
#region

using System;
using System.Data;
using System.Text;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Configuration;

#endregion

namespace Ralmetra.Reader.Db.Sql.Configuration
{
	internal class SqlUnlimitedInfo : AbstractUnlimitedInfo
	{
		/// <summary>
		/// Column names used for reading, for writing and for the SQL text. Each one must match a
		/// column in CreateCommand.
		/// </summary>
		private const string COL_ID = "id";
		private const string COL_LOCAL = "local_ts";
		private const string COL_SERVER_TS = "server_ts";
		private const string COL_SECONDS = "seconds_left";
		private const string COL_STATE = "curr_state";
		private const string COL_ERR_CODE = "err_code";
		private const string COL_ERR_MSG = "err_msg";
		private const string COL_HASH = "hash";
		private const string COL_PACKET_NAME = "packet_name";
		private const string COL_TRA_METHOD = "transfer_method";
		private const string COL_TABLET_COUNT = "tablet_count";
		private const string COL_SMARTPHONE_COUNT = "smartphone_count";
		private const string COL_EINK_COUNT = "eink_count";
		private const string COL_RECYCLES_LEFT = "recycles_left";
		private const string COL_WORDS_LEFT = "words_left";
		private const string COL_WORDS_INITIAL = "initial_words_limit";
		private const string COL_WORDS_REFILL_COUNT = "words_refill_count";
		private const string COL_SEQ_NUM = "seq_number";
		private const string COL_WORDS_REFILL_PRICE = "words_refill_price";
		private const string COL_ANY_DEVICE_COUNT = "any_device_count";
		private const string COL_WORD_AUTO_PURCHASE = "words_auto_purchase";
		private const string COL_AUDIO = "has_audio_access";
		private const string COL_AUDIO_SINGLE = "has_single_audio_access";
		private const string COL_IS_LIBRARY = "is_library";

		/// <summary>
		/// True until the first successful Save; it decides whether Save inserts or updates.
		/// </summary>
		private bool isNew;

		/// <summary>
		/// Timestamps are stored as DateTime ticks in bigint columns. The id is assigned by the
		/// database, which is why Save never writes it.
		/// </summary>
		internal const string CreateCommand = @"
create table UnlimitedLog (
	id INTEGER primary key,
	local_ts 	bigint not null,
	server_ts bigint not null,
	seconds_left bigint not null,
	curr_state int not null,
	err_code int not null default 0,
	err_msg ntext null,
	hash varchar(100) not null,
    packet_name nvarchar(500) null,
    transfer_method nvarchar(100) null,
    tablet_count int not null default 0,
    smartphone_count int not null default 0,
    eink_count int not null default 0,
    recycles_left int not null default 0,
    words_left int null,
    initial_words_limit int null,
    words_refill_count int not null default 0,
    seq_number bigint null,
    words_refill_price nvarchar(50) null,
    any_device_count int not null default 0,
    words_auto_purchase bit not null default 1,
    has_audio_access bit not null default 0,
    has_single_audio_access bit not null default 0,
    is_library bit not null default 0
);
";

		/// <summary>
		/// Reads every column by name, so the columns selected by the query must include all of
		/// them.
		/// </summary>
		internal SqlUnlimitedInfo(IDataReader reader, byte[] key)
			: base(key)
		{
			Id = SqlDatabase.getValue<int>(reader[COL_ID]);
			// DateTime is rebuilt from the stored ticks, so the value comes back with an
			// unspecified Kind.
			LocalTimestampUtc = new DateTime(SqlDatabase.getValue<long>(reader[COL_LOCAL]));
			ServerTimestampUtc = new DateTime(SqlDatabase.getValue<long>(reader[COL_SERVER_TS]));
			SecondsTillExpiration = SqlDatabase.getValue<long>(reader[COL_SECONDS]);
			State = (UnlimitedState)SqlDatabase.getValue<int>(reader[COL_STATE]);
			ErrorCode = (UnlimitedError)SqlDatabase.getValue<int>(reader[COL_ERR_CODE]);
			ServerErrorMessage = SqlDatabase.getValue<string>(reader[COL_ERR_MSG]);
			Hash = SqlDatabase.getValue<string>(reader[COL_HASH]);

			PacketName = SqlDatabase.getValue<string>(reader[COL_PACKET_NAME]);
			TransferMethod = SqlDatabase.getValue<string>(reader[COL_TRA_METHOD]);
			MaxEinkCount = SqlDatabase.getValue<int>(reader[COL_EINK_COUNT]);
			MaxSmartphoneCount = SqlDatabase.getValue<int>(reader[COL_SMARTPHONE_COUNT]);
			MaxTabletCount = SqlDatabase.getValue<int>(reader[COL_TABLET_COUNT]);
			RecyclesLeft = SqlDatabase.getValue<int>(reader[COL_RECYCLES_LEFT]);
			WordsLeft = SqlDatabase.getValueNullable<int>(reader[COL_WORDS_LEFT]);
			PurchaseWordLimit = SqlDatabase.getValueNullable<int>(reader[COL_WORDS_INITIAL]);
			AdditionalPurchaseCount = SqlDatabase.getValue<int>(reader[COL_WORDS_REFILL_COUNT]);
			SequenceNumber = SqlDatabase.getValueNullable<long>(reader[COL_SEQ_NUM]);
			WordsRefillPriceFormatted = SqlDatabase.getValue<string>(reader[COL_WORDS_REFILL_PRICE]);
			MaxDeviceCount = SqlDatabase.getValue<int>(reader[COL_ANY_DEVICE_COUNT]);
			WordAutoPurchase = SqlDatabase.getValue<bool>(reader[COL_WORD_AUTO_PURCHASE]);
			CanAccessAudio = SqlDatabase.getValue<bool>(reader[COL_AUDIO]);
			// A failing lookup of this column is rethrown as an ArgumentException whose ParamName
			// is the column name, so the caller can tell which column failed.
			try
			{
				CanAccessSingleAudiobook = SqlDatabase.getValue<bool>(reader[COL_AUDIO_SINGLE]);
			}
			catch (ArgumentOutOfRangeException ex)
			{
				throw new ArgumentException(ex.Message, COL_AUDIO_SINGLE);
			}

			IsLibrary = SqlDatabase.getValue<bool>(reader[COL_IS_LIBRARY]);
		}

		/// <summary>
		/// Creates an unsaved record stamped with the current UTC time; Id stays unset until the
		/// first Save runs updateIdFromDb.
		/// </summary>
		internal SqlUnlimitedInfo(byte[] key)
			: base(key)
		{
			LocalTimestampUtc = DateTime.Now.ToUniversalTime();
			isNew = true;
			ErrorCode = UnlimitedError.None;
		}

		/// <summary>
		/// When set, Save and InvalidateHash throw InvalidOperationException instead of writing.
		/// </summary>
		internal bool IsDummyInstance { get; set; }

		/// <summary>
		/// Writes the record with brokeHash true, so the stored hash comes from CalculateHash
		/// called with false as its first argument.
		/// </summary>
		internal void InvalidateHash()
		{
			Save(true);
		}

		/// <summary>
		/// Example of the SQL it builds. An insert becomes "INSERT INTO UnlimitedLog (local_ts,
		/// ..., hash) VALUES(:local_ts, ..., :hash)". An update becomes "UPDATE UnlimitedLog SET
		/// local_ts = :local_ts, ..., hash = :hash WHERE id = :id".
		/// </summary>
		private void Save(bool brokeHash)
		{
			if (IsDummyInstance)
			{
				throw new InvalidOperationException();
			}

			StringBuilder command = new StringBuilder();
			if (isNew)
			{
				command.Append("INSERT INTO UnlimitedLog (");
			}
			else
			{
				command.Append("UPDATE UnlimitedLog SET ");
			}

			// Collects the parameter names in the same order as the columns, so the VALUES list
			// lines up with the column list.
			var paramList = new System.Collections.Generic.List<string>();

			using (IDbCommand comm = SqlConfig.Instance.getCommand(true))
			{
				addSaveParam(comm, command, paramList, COL_LOCAL, LocalTimestampUtc.Ticks, isNew);
				addSaveParam(comm, command, paramList, COL_SERVER_TS, ServerTimestampUtc.Ticks, isNew);
				addSaveParam(comm, command, paramList, COL_SECONDS, SecondsTillExpiration, isNew);
				addSaveParam(comm, command, paramList, COL_STATE, (int)State, isNew);
				addSaveParam(comm, command, paramList, COL_ERR_CODE, (int)ErrorCode, isNew);
				addSaveParam(comm, command, paramList, COL_ERR_MSG, ServerErrorMessage, isNew);
				addSaveParam(comm, command, paramList, COL_PACKET_NAME, PacketName, isNew);
				addSaveParam(comm, command, paramList, COL_TRA_METHOD, TransferMethod, isNew);
				addSaveParam(comm, command, paramList, COL_EINK_COUNT, MaxEinkCount, isNew);
				addSaveParam(comm, command, paramList, COL_TABLET_COUNT, MaxTabletCount, isNew);
				addSaveParam(comm, command, paramList, COL_SMARTPHONE_COUNT, MaxSmartphoneCount, isNew);
				addSaveParam(comm, command, paramList, COL_RECYCLES_LEFT, RecyclesLeft, isNew);
				addSaveParam(comm, command, paramList, COL_WORDS_LEFT, WordsLeft, isNew);
				addSaveParam(comm, command, paramList, COL_WORDS_INITIAL, PurchaseWordLimit, isNew);
				addSaveParam(comm, command, paramList, COL_WORDS_REFILL_COUNT, AdditionalPurchaseCount, isNew);
				addSaveParam(comm, command, paramList, COL_SEQ_NUM, SequenceNumber, isNew);
				addSaveParam(comm, command, paramList, COL_WORDS_REFILL_PRICE, WordsRefillPriceFormatted, isNew);
				addSaveParam(comm, command, paramList, COL_ANY_DEVICE_COUNT, MaxDeviceCount, isNew);
				addSaveParam(comm, command, paramList, COL_WORD_AUTO_PURCHASE, WordAutoPurchase, isNew);
				addSaveParam(comm, command, paramList, COL_AUDIO, CanAccessAudio, isNew);
				addSaveParam(comm, command, paramList, COL_AUDIO_SINGLE, CanAccessSingleAudiobook, isNew);
				addSaveParam(comm, command, paramList, COL_IS_LIBRARY, IsLibrary, isNew);

				// The hash is computed after every other field is queued and is written as the
				// last column.
				Hash = CalculateHash(!brokeHash, 1);
				addSaveParam(comm, command, paramList, COL_HASH, Hash, isNew);

				// Drops the trailing ", " left by the last addSaveParam call.
				command.Remove(command.Length - 2, 2);
				if (isNew)
				{
					command.Append(") VALUES(");
					foreach (string p in paramList)
					{
						command.AppendFormat("{0}, ", p);
					}
					// Removes the trailing ", " after the last value placeholder.
					command.Remove(command.Length - 2, 2);
					command.Append(")");
				}
				else
				{
					command.Append(" WHERE id = :id");
					comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
					paramList.Add(":id");
				}

				comm.CommandText = command.ToString();
				comm.ExecuteNonQuery();

				// The command object is reused for the id lookup, so the save parameters must be
				// cleared first.
				comm.Parameters.Clear();
				updateIdFromDb(comm);
			}
		}

		public void Save()
		{
			Save(false);
		}

		/// <summary>
		/// Appends "name, " for an insert or "name = :name, " for an update. It binds the value to
		/// ":name" and records that name for the VALUES clause.
		/// </summary>
		private void addSaveParam<T>(IDbCommand command, StringBuilder sb, System.Collections.Generic.List<string> paramList, string name, T value, bool isNew)
		{
			if (isNew)
			{
				sb.AppendFormat("{0}, ", name);
			}
			else
			{
				sb.AppendFormat("{0} = :{0}, ", name);
			}

			command.Parameters.Add(SqlDocDb.Instance.getParameter(":" + name, value));

			paramList.Add(":" + name);
		}

		/// <summary>
		/// Only acts after an INSERT. It finds the new row by hash and server timestamp and then
		/// marks the record as existing.
		/// </summary>
		private void updateIdFromDb(IDbCommand comm)
		{
			if (isNew)
			{
				comm.CommandText = String.Format("SELECT id FROM UnlimitedLog where {0} = :h AND {1} = :s", COL_HASH, COL_SERVER_TS);
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":h", Hash));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":s", ServerTimestampUtc.Ticks));

				Id = SqlDatabase.getValue<long>(comm.ExecuteScalar());
				isNew = false;
			}
		}
	}
}
