/*
 * Wraps one SQLite file for subclasses that supply schema creation, default data and first-run
 * detection through four abstract hooks. The constructor drives these hooks in a fixed order: open
 * (creating the schema if the file was missing), check for a first run, then fill. Every query
 * goes through a command from getCommand. The acquire/release pair lets one thread at a time hold
 * the database, and each acquiring command gets its own freshly opened connection, which release
 * disposes. Static getValue helpers convert raw SQLite results (longs, strings or DBNull) into the
 * requested .NET types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.Common;
using Mono.Data.Sqlite;

namespace Ralmetra.Reader.Db.Sql
{
    public abstract class SqlDatabase
    {
        /// <summary>
        /// True when the file was missing at construction or checkFirstRun reported a first run;
        /// exposed as WasCreated.
        /// </summary>
        protected bool firstRun;
        protected string path;
        /// <summary>
        /// The first command that acquired the database for the current owner thread. Only
        /// releasing this command clears ownership, so nested commands on the same thread don't
        /// free the database early.
        /// </summary>
        private ThreadSafeCommand owningCommand;

        /// <summary>
        /// The constructor calls these hooks, so they run before the derived constructor's body;
        /// fields that the derived constructor body assigns are not yet set when they run.
        /// </summary>
        protected abstract void createDb();
        protected abstract void fillDb();
        protected abstract void clearDb();
        protected abstract bool checkFirstRun();

        public SqlDatabase(string path)
            : this(path, null)
        {   
        }

        /// <summary>
        /// Managed thread id of the thread holding the database, or -1 when none does; it is read
        /// and written only under dbLock.
        /// </summary>
        private int owner = -1;
        private readonly object dbLock = new object();

        internal SqlDatabase(string path, byte[] pass)
        {
            // With a null path nothing is opened and no hook runs, so path and DbPath stay null.
            if (path == null) return;
            this.path = path;
            // This must be checked before openDb, because opening a connection creates the file
            // and would hide that it was missing.
            if (!File.Exists(path)) firstRun = true;
            try
            {
                openDb(path, pass);
            }
            catch (Exception ex)
            {
                Log.Error("Database.ctor - openDB: {0} {1}", ex.Message, ex.StackTrace);
                // The error is wrapped with the path so the caller sees which file failed; the
                // other steps rethrow unchanged.
                throw new Exception("cant open db: " + DbPath, ex);
            }
            try
            {
                // Short-circuit: when the file was missing, checkFirstRun is not called at all.
                firstRun = firstRun || checkFirstRun();
            }
            catch (Exception ex) { Log.Error("Database.ctor - checkFirstRun: {0} {1}", ex.Message, ex.StackTrace); throw; }
            try
            {
                if (firstRun) fillDb();
            }
            catch (Exception ex) { Log.Error("Database.ctor - fillDb: {0} {1}", ex.Message, ex.StackTrace); throw; }
        }

        public void RecreateDefault()
        {
            // The data is cleared before refilling; reversing the order would wipe the defaults
            // just written.
            clearDb();
            fillDb();
        }

        internal IDataParameter getParameter(string p, DbType type)
        {
            return new SqliteParameter(p, type);
        }

        internal IDataParameter getParameter(string p, object val)
        {
            // Booleans are stored as integers, so true becomes 1 and false becomes 0.
            if (val != null && val is bool)
            {
                return new SqliteParameter(p, (bool)val ? 1 : 0);
            }

            return new SqliteParameter(p, val);
        }
        
        protected void clearTable(string tableName)
        {
            using (IDbCommand command = getCommand())
            {
                // Table names can't be bound as parameters, so the name is double-quoted with
                // embedded quotes doubled; for example, a"b becomes "a""b". A null name becomes
                // "".
                command.CommandText = string.Format("DELETE FROM \"{0}\";", (tableName ?? string.Empty).Replace("\"", "\"\""));
                command.ExecuteNonQuery();
                Log.Verbose(this, "table {0} cleared", tableName);
            }
        }

        /// <summary>
        /// Takes the caller's table list and command, so one GetAllTables call can serve many
        /// creates. Failures are only logged, so a bad statement does not stop later tables from
        /// being created.
        /// </summary>
        protected void CreateTable(List<string> existingTables, IDbCommand cmd, string tableName, string sql)
        {
            try
            {
                if (!existingTables.Contains(tableName))
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    Log.Verbose(this, "table {0} created", tableName);
                }
                else Log.Verbose(this, "Table {0} already exists", tableName);
            }
            catch (Exception ex)
            {
                Log.Error("Exception while creating table {0}: {1}", tableName, ex.Message);
            }
        }

        protected List<string> GetAllTables()
        {
            List<string> tableNames = new List<string>();
            if (!File.Exists(path)) return tableNames;
            using (IDbCommand cmd = getCommand())
            {
                // Rows with null sql are SQLite's automatic indexes. Indexes, views and triggers
                // with SQL text are still listed alongside tables.
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE sql IS NOT NULL";
                using (IDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        tableNames.Add((String)reader[0]);
                return tableNames;
            }
        }

        public bool tableExists(string tableName)
        {
            Log.Verbose(this, string.Format("tableExists started tableName={0}", tableName));
            if (!File.Exists(path))
            {
                Log.Verbose(this, string.Format("tableExists tableName={0} file path={1} does not exists", tableName, path));
                return false;
            }
            string sql = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@tableName";
            using (IDbCommand cmd = getCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.Add(getParameter("@tableName", tableName));
                // COUNT(*) comes back as a 64-bit integer, and getValue converts it to int.
                int val = getValue<int>(cmd.ExecuteScalar());
                Log.Verbose(this, string.Format("tableExists tableName={0} result={1}", tableName, val));
                return (val > 0);
            }
        }

        public bool ColumnExists(string tableName, string columnName)
        {
            Log.Verbose(this, string.Format("ColumnExists started tableName={0} columnName={1}", tableName, columnName));
            if (!tableExists(tableName)) return false;
            using (IDbCommand cmd = getCommand())
            {
                cmd.CommandText = string.Format("PRAGMA table_info('{0}')", (tableName ?? string.Empty).Replace("'", "''"));
                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var name = getValue<string>(rdr, "name");
                        Log.Verbose(this, string.Format("ColumnExists checking name={0}", name));
                        if (name == columnName)
                        {
                            Log.Verbose(this, string.Format("ColumnExists found tableName={0} columnName={1}", tableName, columnName));
                            // Returning here still disposes the reader and the command through the
                            // using blocks.
                            return true;
                        }
                    }
                }
            }
            Log.Verbose(this, string.Format("ColumnExists not found tableName={0} columnName={1}", tableName, columnName));
            return false;
        }

        public static T? getValueNullable<T>(IDataReader reader, string column) where T : struct
        {
            Type type = typeof(T);

            int ordinal = reader.GetOrdinal(column);


            if (reader.IsDBNull(ordinal)) return null;
            // Int64 is read directly; other types are fetched as objects and converted below.
            object val = type == typeof(long) ? reader.GetInt64(ordinal) : reader.GetValue(ordinal);

            //sqlite zwraca '' zamiast null mimo iż typ kolumny jest zdefiniowany jako column(20) WideString , dlatego:

            if (val == null || val.Equals(DBNull.Value))
            {
                return null;
            }
            if (val is string && string.IsNullOrEmpty(val as string))
            {
                return null;
            }

            try
            {
                // Example: for T = int, a long value of 5 converts to 5. A value that can't
                // convert is wrapped with the column name.
                return (T)Convert.ChangeType(val, type);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("getValue<{0}>(\"{1}\") for column {2} Failed ", type.Name, val, column), ex);
            }

        }
        public static T? getValueNullable<T>(object result) where T : struct
        {
            if (result == null || result.Equals(DBNull.Value)) return null;
            if (result is string && string.IsNullOrEmpty(result as string))
                return null;

            Type type = typeof(T);
            // Convert.ChangeType accepts only "True" or "False" text for Boolean, so SQLite's "0"
            // or "1" is first mapped to "false" or "true".
            if (type.Equals(typeof(Boolean)) && result is String)
            {
                string resStr = result as string;
                if ((result as string) == "0") result = "false";
                if (resStr == "1") result = "true";
            }

            try
            {
                return (T)Convert.ChangeType(result, type);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("getValue<{0}>(\"{1}\") Failed ", type.Name, result), ex);
            }
        }
        public static T getValue<T>(IDataReader reader, string column)
        {
            Type type = typeof(T);

            object result = null;

            try
            {
                result = reader[column];
                // A NULL column yields default(T), for example 0 for int or null for string,
                // rather than an exception.
                if (result == DBNull.Value) return default(T);
		
		// Conversion errors from this call are wrapped a second time here, adding the column name.
		return getValue<T>(result);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("getValue<{0}>(\"{1}\") for column {2} Failed ", type.Name, result, column), ex);
            }
        }

        public static T getValue<T>(object result)
        {
            Type type = typeof(T);

            // "0" and "1" strings become false and true, as in getValueNullable. Other strings go
            // to Convert unchanged.
            if (type.Equals(typeof(Boolean)) && result is String)
            {
                string resStr = result as string;
                if ((result as string) == "0") result = "false";
                if (resStr == "1") result = "true";
            }

            try
            {
                // A null result converts to null for reference types and throws for value types.
                // The exception is wrapped.
                return (T)Convert.ChangeType(result, type);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("getValue<{0}>(\"{1}\") Failed ", type.Name, result), ex);
            }
        }

        public void Execute(string sql)
        {
            // A null or empty script is ignored instead of running an empty command.
            if (string.IsNullOrEmpty(sql)) return;
            using (IDbCommand cmd = getCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public bool WasCreated { get { return firstRun; } }

        protected internal virtual IDbCommand getCommand()
        {
            return new ThreadSafeCommand(this);
        }
        protected internal virtual IDbCommand getCommand(bool reuse)
        {
            return new ThreadSafeCommand(this, reuse);
        }
        /// <summary>
        /// Every access opens a new connection, and the caller must dispose it. acquire assigns one
        /// to each command.
        /// </summary>
        protected internal virtual SqliteConnection DbConnection
        {
            get
            {
                SqliteConnection conn = new SqliteConnection(DbConnectionString);
                conn.Open();
                return conn;
            }
        }

        protected internal virtual string DbConnectionString
        {
            get
            {
                return string.Format(CONN_STRING, DbPath);
            }
        }

        public virtual string DbPath
        {
            get
            {
                return path;
            }
        }

        protected virtual void openDb(string path, byte[] pass)
        {
            Log.Verbose(this, "Trying to open database {0} ({1})", path, DbPath);

            bool exists = File.Exists(DbPath);
            // Opening a connection creates the file when it is missing; the connection is disposed
            // at once, and createDb then runs only if the file did not exist before.
            using (DbConnection) //open it first
            {
                if (pass != null) pass.Initialize();
                try
                {
                    // A failure in createDb is logged and passed on, so construction fails as it
                    // does when checkFirstRun or fillDb fail.
                    if (!exists) createDb();
                }
                catch (Exception ex)
                {
                    Log.Error("creating db: {0} {1}", ex.Message, ex.StackTrace);
                    throw;
                }
            }
        }

        internal void acquire(ThreadSafeCommand command)
        {
            lock (dbLock)
            {
                // Any other thread waits until ownership returns to -1. The owning thread passes
                // straight through, so nested commands on that thread don't deadlock.
                while (owner != -1 && owner != Thread.CurrentThread.ManagedThreadId)
                {
                    Monitor.Wait(dbLock);
                }
                owner = Thread.CurrentThread.ManagedThreadId;

                if (owningCommand == null)
                    owningCommand = command;
                // The command receives its own open connection, which release disposes.
                command.Connection = DbConnection;
            }
        }

        internal void release(ThreadSafeCommand command)
        {
            lock (dbLock)
            {
                // Only the owner thread may release. Any other thread gets an exception before
                // anything is disposed.
                if (owner != Thread.CurrentThread.ManagedThreadId)
                    throw new Exception("Attempt to release db from command, which is not an owner.\r\nOwner = " + owner + ", command = " + command.CommandText);

                // Ownership is cleared only when the first acquiring command is released.
                // Releasing an inner command leaves the thread still holding the database.
                if (ReferenceEquals(command, owningCommand))
                {
                    owner = -1;
                    owningCommand = null;
                }
                try
                {
                    IDbConnection dbcn = null;
                    if (command != null)
                    {
                        if (command.Connection != null)
                        {
                            dbcn = command.Connection;
                        }
                        // The connection is captured before the command is disposed, then disposed
                        // separately so the file handle closes.
                        command.Dispose();
                        if (dbcn != null)
                        {
                            dbcn.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(this, "Exception while closing db connection:{0}\r\n{1}\r\ncommand:{2}", ex.Message, ex.StackTrace, command.CommandText);
                }
                // This wakes one waiting thread. If ownership is still held, that thread goes back
                // to waiting in acquire's loop.
                Monitor.Pulse(dbLock);
            }
        }

        protected void ExecuteScript(string pathToScript)
        {
            try
            {
                // The command is disposed after the script, so release runs and the thread gives
                // up the database.
                using (IDbCommand cmd = getCommand())
                {
                    string sql = File.ReadAllText(pathToScript);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Script failures are only logged, and the caller continues.
                Log.Warning(this, "error while executing script {0} {1} {2}", pathToScript, ex.Message, ex.StackTrace);
            }
        }


        /// <summary>
        /// The file path is substituted into this string by DbConnectionString.
        /// </summary>
        private static readonly string CONN_STRING = "Data Source={0};";

        public const int DB_CORE_VERSION = 29;
    }
}
