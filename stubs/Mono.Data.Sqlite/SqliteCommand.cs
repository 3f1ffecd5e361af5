// Stands in for Mono.Data.Sqlite.SqliteCommand (Mono's ADO.NET provider), over Microsoft.Data.Sqlite:
// its readers and scalars give the values Mono gave (see SqliteDataReader); as in Mono, Prepare on a command whose
// connection is not open yet leaves the statement to be prepared when it runs.
using System;
using System.Data;
using System.Data.Common;

namespace Mono.Data.Sqlite
{
    public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand, ICloneable
    {
        public SqliteCommand()
        {
        }

        public SqliteCommand(SqliteConnection connection) : base(null, connection)
        {
        }

        public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection)
        {
        }

        public new SqliteDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new SqliteDataReader ExecuteReader(CommandBehavior behavior) => new SqliteDataReader(base.ExecuteReader(behavior));

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public override void Prepare()
        {
            if (Connection?.State == ConnectionState.Open)
            {
                base.Prepare();
            }
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>A new command on the same connection and transaction, with the same text and parameter values.</summary>
        public object Clone()
        {
            var clone = new SqliteCommand
            {
                CommandText = CommandText,
                Connection = Connection,
                Transaction = Transaction,
                CommandTimeout = CommandTimeout,
                CommandType = CommandType,
                UpdatedRowSource = UpdatedRowSource
            };
            foreach (Microsoft.Data.Sqlite.SqliteParameter p in Parameters)
            {
                clone.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value) { Direction = p.Direction });
            }
            return clone;
        }
    }
}
