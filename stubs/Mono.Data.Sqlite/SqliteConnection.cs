// Stands in for Mono.Data.Sqlite.SqliteConnection (Mono's ADO.NET provider), over Microsoft.Data.Sqlite.
namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection()
        {
        }

        public SqliteConnection(string connectionString) : base(connectionString)
        {
        }
    }
}
