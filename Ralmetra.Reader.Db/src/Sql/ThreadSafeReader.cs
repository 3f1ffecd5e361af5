/*
 * Forwards every IDataReader and IDataRecord member to an inner reader created by
 * ThreadSafeCommand.ExecuteReader, and carries the database hold that method left acquired. That
 * hold ends only in Dispose. Close closes the inner reader but does not release the database, so
 * callers need to dispose the reader, for example with using. With reuse, the command's text at
 * construction is kept so that Dispose can restore it.
 */
using System;
using System.Data;

namespace Ralmetra.Reader.Db.Sql
{
    class ThreadSafeReader : IDataReader
    {
        IDataReader reader;
        SqlDatabase db;
        ThreadSafeCommand command;
        /// <summary>
        /// Set only when reuse is true; otherwise it stays null and is not read.
        /// </summary>
        string commText;
        bool reuse;

        internal ThreadSafeReader(IDataReader r, SqlDatabase db, ThreadSafeCommand comm, bool reuse)
        {
            reader = r;
            this.db = db;
            command = comm;
            this.reuse = reuse;
            if (reuse)
            {
                // Read after the command executed, so this is the same text ThreadSafeCommand
                // captured in oldText.
                commText = comm.CommandText;
            }
        }

        #region IDataReader members
        public void Close()
        {
            // Only the inner reader is closed; the database stays held until Dispose.
            reader.Close();
        }

        public int Depth
        {
            get { return reader.Depth; }
        }

        public DataTable GetSchemaTable()
        {
            return reader.GetSchemaTable();
        }

        public bool IsClosed
        {
            get { return reader.IsClosed; }
        }

        public bool NextResult()
        {
            return reader.NextResult();
        }

        public bool Read()
        {
            return reader.Read();
        }

        public int RecordsAffected
        {
            get { return reader.RecordsAffected; }
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// The inner reader is disposed before the database is released. The command text is
        /// restored, only with reuse, while the database is still held, so a reused command is
        /// not written after another thread has acquired it.
        /// </summary>
        public void Dispose()
        {
            reader.Dispose();
            if (reuse)
            {
                command.CommandText = commText;
            }
            // The same command object that ExecuteReader passed to db.acquire is passed to release
            // here.
            db.release(command);
        }
        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public bool GetBoolean(int i)
        {
            return reader.GetBoolean(i);
        }

        public byte GetByte(int i)
        {
            return reader.GetByte(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(int i)
        {
            return reader.GetChar(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(int i)
        {
            return reader.GetData(i);
        }

        public string GetDataTypeName(int i)
        {
            return reader.GetDataTypeName(i);
        }

        public DateTime GetDateTime(int i)
        {
            return reader.GetDateTime(i);
        }

        public decimal GetDecimal(int i)
        {
            return reader.GetDecimal(i);
        }

        public double GetDouble(int i)
        {
            return reader.GetDouble(i);
        }

        public Type GetFieldType(int i)
        {
            return reader.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            return reader.GetFloat(i);
        }

        public Guid GetGuid(int i)
        {
            return reader.GetGuid(i);
        }

        public short GetInt16(int i)
        {
            return reader.GetInt16(i);
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public long GetInt64(int i)
        {
            return reader.GetInt64(i);
        }

        public string GetName(int i)
        {
            return reader.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return reader.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public object GetValue(int i)
        {
            return reader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            return reader.GetValues(values);
        }

        public bool IsDBNull(int i)
        {
            return reader.IsDBNull(i);
        }

        /// <summary>
        /// Virtual, unlike the int indexer below, so a subclass can change lookup by column name.
        /// </summary>
        public virtual object this[string name]
        {
            get { return reader[name]; }
        }

        public object this[int i]
        {
            get { return reader[i]; }
        }
        #endregion
    }
}
