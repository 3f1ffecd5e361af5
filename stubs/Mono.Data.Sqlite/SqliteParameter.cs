// Stands in for Mono.Data.Sqlite.SqliteParameter (Mono's ADO.NET provider), over Microsoft.Data.Sqlite.
using System.Data;

namespace Mono.Data.Sqlite
{
    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        public SqliteParameter()
        {
        }

        public SqliteParameter(string name, object value) : base(name, value ?? System.DBNull.Value)
        {
        }

        public SqliteParameter(string name, DbType type)
        {
            ParameterName = name;
            DbType = type;
        }
    }
}
