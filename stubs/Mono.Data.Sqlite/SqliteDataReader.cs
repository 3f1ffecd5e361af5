// Stands in for Mono.Data.Sqlite.SqliteDataReader (Mono's ADO.NET provider), over Microsoft.Data.Sqlite's
// reader. Like Mono's, it gives DateTime for columns declared datetime/date/timestamp and bool for
// bit/bool/boolean (Microsoft.Data.Sqlite gives the stored text or integer).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Mono.Data.Sqlite
{
    public class SqliteDataReader : DbDataReader
    {
        private readonly DbDataReader reader;

        internal SqliteDataReader(DbDataReader reader)
        {
            this.reader = reader;
        }

        private bool IsDate(int i) => DeclaredType(i) is "DATETIME" or "DATE" or "TIMESTAMP";

        private bool IsBool(int i) => DeclaredType(i) is "BIT" or "BOOL" or "BOOLEAN";

        private string DeclaredType(int i) => reader.GetDataTypeName(i).ToUpperInvariant();

        public override object GetValue(int ordinal)
        {
            object value = reader.GetValue(ordinal);
            if (value is string text && text.Length > 0 && IsDate(ordinal))
                return reader.GetDateTime(ordinal);
            if (value is long number && IsBool(ordinal))
                return number != 0;
            return value;
        }

        public override Type GetFieldType(int ordinal) =>
            IsDate(ordinal) ? typeof(DateTime) : IsBool(ordinal) ? typeof(bool) : reader.GetFieldType(ordinal);

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => reader.Depth;
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override bool GetBoolean(int ordinal) => reader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override string GetString(int ordinal) => reader.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override bool NextResult() => reader.NextResult();
        public override bool Read() => reader.Read();
        public override DataTable GetSchemaTable() => reader.GetSchemaTable();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close() => reader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
