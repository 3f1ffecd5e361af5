/*
 * Keeps the last-synchronization timestamps in the Sync_Dates key/value table, caching each one in
 * a field after the first read. The base ASqlSettingsDb reads and writes through the two query
 * format strings and the Db given here, which take a key in place of {0}. A getter queries only
 * while its field has no value, so a key whose stored value is NULL is queried again on every
 * read. Setters write the database first and then the field. clearDates nulls every stored value
 * and all six fields together.
 */
using System;
using System.Data;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Daty synchronizacji w sql
    /// </summary>
    class SqlSyncDates : ASqlSettingsDb, ISyncDates
    {
        /// <summary>
        /// Key for the full-sync request time; internal, so other classes in the assembly can read
        /// the same key.
        /// </summary>
        internal const string SYNC_FULL_REQUESTED = "fs_req";

        private static SqlSyncDates instance;

        /// <summary>
        /// Created on first access and reused afterwards; the check and the assignment are not
        /// locked.
        /// </summary>
        public static SqlSyncDates Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SqlSyncDates();
                }
                return instance;
            }
        }

        internal SqlSyncDates()
        {
        }
        protected override string UpdateQueryFormat
        {
            // Changes only the value column; a key missing from Sync_Dates gains no row, because
            // UPDATE then affects zero rows.
            get { return "UPDATE Sync_Dates SET value = :val WHERE key = '{0}'"; }
        }

        protected override string SelectQueryFormat
        {
            get { return "SELECT value FROM Sync_Dates WHERE key = '{0}'"; }
        }

        protected override SqlDatabase Db
        {
            get
            {
                return SqlDocDb.Instance;
            }
        }

        /// <summary>
        /// Wyzerowanie wszystkich danych
        /// </summary>
        public void clearDates()
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = "UPDATE Sync_Dates SET value = NULL";
                comm.ExecuteNonQuery();

                // The caches are reset together with the table, so the next read of each property
                // goes back to the database and finds NULL.
                this.shelves = this.meta = this.timings = this.notes = null;
                this.trash = this.fullSyncRequested = null;
            }
        }

        //Cachowanie value w obiektach

        DateTime? shelves;
        DateTime? trash;
        DateTime? meta;
        DateTime? timings;
        DateTime? notes;

        DateTime? fullSyncRequested;

        /// <summary>
        /// First read loads the "shelves" key; after a date is set, later reads return it without a
        /// query.
        /// </summary>
        public DateTime? LastShelvesSync
        {
            get
            {
                if (!shelves.HasValue)
                {
                    shelves = getPropertyNullable<DateTime>("shelves");
                }

                return shelves;
            }

            set
            {
                // The database is written before the field, so if updateProperty throws the field
                // keeps its previous value.
                this.updateProperty("shelves", value, true);
                shelves = value;
            }
        }

        public DateTime? LastTrashSync
        {
            get
            {
                if (!trash.HasValue)
                {
                    trash = getPropertyNullable<DateTime>("trash");
                }

                return trash;
            }

            set
            {
                this.updateProperty("trash", value, true);
                trash = value;
            }
        }

        public DateTime? LastSyncDocumentsMeta
        {
            get
            {
                if (!meta.HasValue)
                {
                    meta = getPropertyNullable<DateTime>("meta");
                }

                return meta;
            }

            set
            {
                this.updateProperty("meta", value, true);
                meta = value;
            }
        }

        public DateTime? LastSyncTime
        {
            get
            {
                if (!timings.HasValue)
                {
                    // LastSyncTime uses the key "time" and is cached in the timings field.
                    timings = getPropertyNullable<DateTime>("time");
                }

                return timings;
            }

            set
            {
                this.updateProperty("time", value, true);
                timings = value;
            }
        }

        public DateTime? LastSyncNotes
        {
            get
            {
                if (!notes.HasValue)
                {
                    notes = getPropertyNullable<DateTime>("notes");
                }

                return notes;
            }

            set
            {
                // LastSyncNotes is also read by SqlSampleMapping.delete to timestamp removed text
                // fragments.
                this.updateProperty("notes", value, true);
                notes = value;
            }
        }

        public DateTime? FullSyncRequested
        {
            get
            {
                if (!fullSyncRequested.HasValue)
                {
                    // Uses the shared SYNC_FULL_REQUESTED key instead of a literal.
                    fullSyncRequested = getPropertyNullable<DateTime>(SYNC_FULL_REQUESTED);
                }

                return fullSyncRequested;
            }

            set
            {
                this.updateProperty(SYNC_FULL_REQUESTED, value, true);
                fullSyncRequested = value;
            }
        }
    }
}
