/*
 * Keeps the catalogue language filters from the Catalogue_Lan table in a dictionary keyed by row
 * id, loaded on first access and afterwards served from memory. Available and Enabled hand out new
 * LanFilter objects built from the cached ones. update compares the caller's filters with the
 * cache, flips the changed flags in memory and then writes them back with at most two UPDATE
 * statements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralmetra.Reader.Db.Configuration;
using System.Data;

namespace Ralmetra.Reader.Db.Sql.Configuration
{
    class SqlCatalogueLanFilter : AbstractCatalogueLanFilter
    {
        #region Fields

        /// <summary>
        /// Guards the first load of cache; the members below then lock on the dictionary returned
        /// by Cache.
        /// </summary>
        readonly object cacheLock = new object();
        Dictionary<short, LanFilter> cache = null;
        Dictionary<short, LanFilter> Cache
        {
            get
            {
                lock (cacheLock)
                {
                    if (cache == null)
                    {
                        readCache();
                    }
                    return cache;
                }
            }
        }

        /// <summary>
        /// Not symmetrical methods, reads database and fills cache
        /// Can be used to force database read
        /// </summary>
        private void readCache()
        {
            // The dictionary is assigned before it is filled; the Cache getter reaches this point
            // while holding cacheLock.
            cache = new Dictionary<short, LanFilter>();
            lock (cache)
            {
                IDbCommand comm = SqlConfig.Instance.getCommand();

                comm.CommandText = "SELECT * FROM Catalogue_Lan";

                using (IDataReader reader = comm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string loc = SqlDatabase.getValue<string>(reader["locale"]);
                        bool selected = SqlDatabase.getValue<bool>(reader["selected"]);
                        short id = SqlDatabase.getValue<short>(reader["id"]);
                        LanFilter fill = new LanFilter(loc, selected, id);
                        // When an id repeats, the first row read is kept.
                        if (!cache.ContainsKey(id))
                        {
                            cache.Add(id, fill);
                        }
                    }
                }
            }
        }

        #endregion

        #region methods
        public override LanFilter[] Available
        {
            get
            {
                lock (Cache)
                {
                    // Assumes ids run from 1 to Count without gaps: ids 1, 2 and 3 fill a
                    // three-entry array, but a gap makes the dictionary indexer throw
                    // KeyNotFoundException.
                    LanFilter[] result = new LanFilter[Cache.Count];
                    for (short i = 0; i < result.Length; i++)
                    {
                        result[i] = new LanFilter(Cache[(short)(i + 1)]);
                    }
                    return result;
                }
            }
        }

        public override LanFilter[] Enabled
        {
            get
            {
                lock (Cache)
                {
                    List<LanFilter> result = new List<LanFilter>(Cache.Count);
                    foreach (KeyValuePair<short, LanFilter> entry in Cache)
                    {
                        if (entry.Value.Enabled)
                        {
                            result.Add(new LanFilter(entry.Value));
                        }
                    }
                    return result.ToArray();
                }
            }
        }

        /// <returns>
        /// true if database was updated (and cache as well), 
        /// false if selected options in Filter defaultLevel were equal to selected options in Filter with a parameter
        /// Check this flag as a way to determine if the places viewed should be changed
        /// </returns>
        public override bool update(LanFilter[] updated)
        {
            // Comma-separated id lists for the rows being switched on and the rows being switched
            // off.
            StringBuilder enable = new StringBuilder();
            StringBuilder disable = new StringBuilder();
            bool dirty = false;

            //Check if any changes were made
            IDbCommand comm;
            lock (Cache)
            {
                foreach (LanFilter newValue in updated)
                {
                    // An id that is not in the cache makes the dictionary indexer throw
                    // KeyNotFoundException.
                    LanFilter toUpdate = Cache[newValue.Id];
                    if (toUpdate.Enabled != newValue.Enabled)
                    {
                        dirty = true;
                        if (newValue.Enabled)
                        {
                            enable.AppendFormat("{0}, ", newValue.Id);
                        }
                        else
                        {
                            disable.AppendFormat("{0}, ", newValue.Id);
                        }
                        // The cached filter is changed in memory before the database is written
                        // below.
                        toUpdate.Enabled = newValue.Enabled;
                    }
                }
                // When nothing changed, no query is run.
                if (!dirty) return false;
            }

            //Executing queries
            if (enable.Length > 0) enable.Remove(enable.Length - 2, 2);
            // Drops the trailing ", ": switching on ids 2 and 5 builds "2, 5, ", which becomes "2,
            // 5" and then WHERE id IN (2, 5).
            if (disable.Length > 0) disable.Remove(disable.Length - 2, 2);

            // One command object serves both statements; each assignment replaces the command text
            // before it runs.
            comm = SqlConfig.Instance.getCommand();

            if (enable.Length > 0)
            {
                comm.CommandText = string.Format("UPDATE Catalogue_Lan SET selected = 1 WHERE id IN ({0})", enable);
                comm.ExecuteNonQuery();
            }
            if (disable.Length > 0)
            {
                comm.CommandText = string.Format("UPDATE Catalogue_Lan SET selected = 0 WHERE id IN ({0})", disable);
                comm.ExecuteNonQuery();
            }
            return true;
        }
        #endregion
    }
}
