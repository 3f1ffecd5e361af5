/*
 * Wraps a SqliteCommand as an IDbCommand whose execute methods hold the owning SqlDatabase between
 * db.acquire and db.release. Before each execution, ensureConnected either rebuilds the inner
 * command from db.getCommand, when the connection is missing or not open, or snapshots its
 * parameters into savedParams. When ExecuteReader hands out a ThreadSafeReader, the release is
 * left to that reader's Dispose. With reuse set, the command text read just before executing is
 * written back afterwards, and saved parameters missing from the command are added again. The
 * remaining members forward to the inner command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using Ralmetra.Core.Utils.Diag;
using System.Threading;
using System.Data.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Core.AudioPlayer.Services;

#pragma warning disable 

namespace Ralmetra.Reader.Db.Sql
{
    class ThreadSafeCommand : IDbCommand, ICloneable
    {
        /// <summary>
        /// Replaced by recreateCommand when the connection is not open, and by Clone on the copy.
        /// </summary>
        protected IDbCommand command;

        protected SqlDatabase db;
        /// <summary>
        /// When true, each execute restores the pre-execution command text, and readers restore it
        /// again on Dispose.
        /// </summary>
        protected bool reuse;
        
        string Tag
        {
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// Resolved from the container on every access; it is not cached.
        /// </summary>
        private ILogService LogService
        {
            get { return IoCContainer.Instance.Resolve<ILogService>(); }
        }

        internal ThreadSafeCommand(SqlDatabase db)
            : this(db, false)
        {

        }

        /// <summary>
        /// Snapshot of the parameters taken by ensureConnected while the connection is open. It is
        /// cleared whenever the Parameters getter is read.
        /// </summary>
        List<SqliteParameter> savedParams = new List<SqliteParameter>();
        internal ThreadSafeCommand(SqlDatabase db, bool reuse)
        {
            try
            {
                this.db = db;
                // The new command has no connection, so unless Connection is assigned first, the
                // first execute goes through recreateCommand.
                command = new SqliteCommand();
                this.reuse = reuse;
            }
            catch (Exception ex)
            {
                Log.Warning(this, "failed to create command: thread-id={2} {0}\r\ncall stack:{1}", ex, Environment.StackTrace, Thread.CurrentThread.ManagedThreadId);
                throw;
            }
        }

        /// <summary>
        /// Builds the replacement in this order: the command text, then saved parameters whose
        /// names the original lacks, then every parameter of the original, then the transaction.
        /// </summary>
        protected virtual IDbCommand recreateCommand(IDbCommand original)
        {
            IDbCommand recreated = db.getCommand();
            recreated.CommandText = original.CommandText;
            copyParameters(original, recreated);
            foreach (SqliteParameter param in original.Parameters)
            {
                recreated.Parameters.Add(param);
            }
            recreated.Transaction = original.Transaction;
            return recreated;
        }

        /// <summary>
        /// Adds each saved parameter whose name the original does not contain. When called with the
        /// same command as both arguments, as reuseMe does, this puts back saved parameters the
        /// command no longer has.
        /// </summary>
        private void copyParameters(IDbCommand original, IDbCommand comm)
        {
            foreach (SqliteParameter param in savedParams)
            {
                if (!original.Parameters.Contains(param.ParameterName))
                {
                    comm.Parameters.Add(param);
                }
            }
        }

        private void reuseMe(string oldText)
        {
            if (reuse)
            {
                command.CommandText = oldText;
                copyParameters(command, command);
            }
        }

        protected virtual void ensureConnected()
        {
            // A null connection or any state other than Open causes a rebuild; only an open
            // connection keeps the current command and refreshes the snapshot.
            if (Connection == null || Connection.State != System.Data.ConnectionState.Open)
            {
                command = recreateCommand(command);
            }
            else
            {
                savedParams.Clear();
                foreach (SqliteParameter param in command.Parameters)
                {
                    savedParams.Add(param);
                }
            }
        }

        #region IDbCommand members

        public void Cancel()
        {
            command.Cancel();
        }

        public string CommandText
        {
            get
            {
                return command.CommandText;
            }
            set
            {
                command.CommandText = value;
            }
        }

        public int CommandTimeout
        {
            get
            {
                return command.CommandTimeout;
            }
            set
            {
                command.CommandTimeout = value;
            }
        }

        public CommandType CommandType
        {
            get
            {
                return command.CommandType;
            }
            set
            {
                command.CommandType = value;
            }
        }

        public IDbConnection Connection
        {
            get
            {
                return command.Connection;
            }
            set
            {
                command.Connection = value;
            }
        }

        public IDbDataParameter CreateParameter()
        {
            return command.CreateParameter();
        }

        public int ExecuteNonQuery()
        {
            string oldText = null;
            try
            {
                // The database is held before ensureConnected, so the rebuild or snapshot and the
                // execution happen under the same hold.
                db.acquire(this);
                ensureConnected();
                if (reuse)
                {
                    // The text is read after ensureConnected, so after a rebuild it is the text
                    // copied onto the new command.
                    oldText = command.CommandText;
                }
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception while executing command:{0};\r\n{1}", this.CommandText, ex.Message);
                Log.Error(msg);
                LogService.BlackBox(ex, msg);                
                throw ex;
            }
            finally
            {
                // The database is released first, and only then is the command text restored by
                // reuseMe.
                db.release(this);
                reuseMe(oldText);
            }
        }

        public virtual IDataReader ExecuteReader(CommandBehavior behavior)
        {
            string oldText = null;
            ThreadSafeReader retVal = null;
            try
            {
                db.acquire(this);
                ensureConnected();
                if (reuse)
                {
                    oldText = command.CommandText;
                }
                IDataReader internalReader = command.ExecuteReader(behavior);
                // The reader takes over the hold and releases the database in its Dispose.
                retVal = new ThreadSafeReader(internalReader, db, this, reuse);
                return retVal;

            }
            catch (Exception ex)
            {
                Log.Error("Exception while executing reader:{0};\r\n{1}", this.CommandText, ex.Message);
                throw ex;
            }
            finally
            {
                // retVal is still null only if an exception occurred before the reader was built,
                // so the hold is released here only in that case.
                if (retVal == null)
                {
                    db.release(this);
                }
                reuseMe(oldText);
            }
        }

        public virtual IDataReader ExecuteReader()
        {
            string oldText = null;
            ThreadSafeReader retVal = null;
            try
            {
                db.acquire(this);
                ensureConnected();
                if (reuse)
                {
                    oldText = command.CommandText;
                }
                IDataReader internalReader = command.ExecuteReader();
                retVal = new ThreadSafeReader(internalReader, db, this, reuse);
                return retVal;

            }
            catch (Exception ex)
            {
                Log.Error("Exception while executing reader:{0};\r\n{1}", this.CommandText, ex.Message);
                throw ex;
            }
            finally
            {
                if (retVal == null)
                {
                    db.release(this);
                }
                reuseMe(oldText);
            }
        }

        public object ExecuteScalar()
        {
            string oldText = null;
            try
            {
                db.acquire(this);
                ensureConnected();
                if (reuse)
                {
                    oldText = command.CommandText;
                }
                return command.ExecuteScalar();

            }
            catch (Exception ex)
            {
                Log.Error("Exception while executing scalar:{0};\r\n{1}", this.CommandText, ex.Message);
                throw ex;
            }
            finally
            {
                db.release(this);
                reuseMe(oldText);
            }
        }

        public IDataParameterCollection Parameters
        {
            get
            {
                // Reading Parameters clears the snapshot, so parameters gathered by an earlier
                // ensureConnected are not re-added after the caller edits the collection.
                savedParams.Clear();
                return command.Parameters;
            }
        }

        public void Prepare()
        {
            command.Prepare();
        }

        public IDbTransaction Transaction
        {
            get
            {
                return command.Transaction;
            }
            set
            {
                command.Transaction = value;
            }
        }

        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return command.UpdatedRowSource;
            }
            set
            {
                command.UpdatedRowSource = value;
            }
        }
        #endregion

        #region IDisposable members

        public void Dispose()
        {
            IDbConnection conn = null;
            // The connection is read before the command is disposed, then closed afterwards, so
            // disposing this wrapper also closes the connection the command used.
            if (command.Connection != null)
            {
                conn = command.Connection;
            }
            command.Dispose();
            if (conn != null)
            {
                conn.Close();
            }
        }
        #endregion

        public object Clone()
        {
            // The copy is built with reuse false and an empty savedParams; only the inner
            // SqliteCommand is cloned.
            ThreadSafeCommand comm = new ThreadSafeCommand(this.db);
            comm.command = (SqliteCommand) ((SqliteCommand)this.command).Clone();
            return comm;
        }
    }
}
