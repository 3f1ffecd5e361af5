/*
 * Key-store command that rewrites plain table and column names in its SQL text into their hashed
 * forms just before it runs, and returns readers that decrypt values. ensureConnected does the
 * rewrite after the base connection step, so callers write SQL with the readable constants. Both
 * ExecuteReader overloads acquire the database for this command before connecting, and pass the
 * command itself to EncryptedReader.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Reader.Db.Sql.Encrypted;
using System.Data;
using System.Linq;

namespace Ralmetra.Reader.Db.Sql.Encrypted
{
    class KeyStoreEncryptedCommand : ThreadSafeCommand
    {
        private KeyStore keyDb;

        public KeyStoreEncryptedCommand(KeyStore db)
            : base(db)
        {
            keyDb = db;
        }

        public override IDataReader ExecuteReader(CommandBehavior behavior)
        {
            db.acquire(this);
            ensureConnected(); 
            return new EncryptedReader(command.ExecuteReader(), keyDb, this);
        }

        public override IDataReader ExecuteReader()
        {
            db.acquire(this);
            ensureConnected();
            return new EncryptedReader(command.ExecuteReader(), keyDb, this);
        }

        protected override void ensureConnected()
        {
            base.ensureConnected();
            doCommandNamesReplace();
        }

        /// <summary>
        /// Every occurrence of each name is rewritten. Names that are prefixes of others, such as
        /// "id_doc" and "drm", can
        /// match inside longer words.
        /// </summary>
        protected void doCommandNamesReplace()
        {
            // Records each name's first index; -1 means the name is absent, and the loop below
            // then adds no position for it.
            Dictionary<string, int> _tables = new Dictionary<string, int>();
            _tables[KeyStore.TABLE_NAME] = this.CommandText.IndexOf(KeyStore.TABLE_NAME);
            _tables[KeyStore.COL_DOC_ID] = this.CommandText.IndexOf(KeyStore.COL_DOC_ID);
            _tables[KeyStore.COL_DRM] = this.CommandText.IndexOf(KeyStore.COL_DRM);
            _tables[KeyStore.COL_EPUB_ID] = this.CommandText.IndexOf(KeyStore.COL_EPUB_ID);
            _tables[KeyStore.COL_IV] = this.CommandText.IndexOf(KeyStore.COL_IV);
            _tables[KeyStore.COL_KEY] = this.CommandText.IndexOf(KeyStore.COL_KEY);
            _tables[KeyStore.COL_PASS] = this.CommandText.IndexOf(KeyStore.COL_PASS);
            _tables[KeyStore.COL_SECRET] = this.CommandText.IndexOf(KeyStore.COL_SECRET);
            _tables[KeyStore.COL_SEED] = this.CommandText.IndexOf(KeyStore.COL_SEED);

            SortedDictionary<int, string> positions = new SortedDictionary<int, string>();

            // order cols/tables by index of start in command text
            foreach (KeyValuePair<string, int> e in _tables)
            {
                // Finds every occurrence, searching again just after the previous match. For
                // "SELECT key FROM Store" this records 7 for key and 16 for Store. A name found at
                // an index already taken replaces the entry stored there.
                for (int i = e.Value; i > -1; i = this.CommandText.IndexOf(e.Key, i + e.Key.Length))
                {
                    positions[i] = e.Key;
                }
            }

            // go from the back to avoid inserting shifts and insert encrypted names in place of the unencrypted ones
            foreach (KeyValuePair<int, string> kvp in positions.Reverse())
            {
                // Swapping from the highest index down keeps the lower indexes valid even when a
                // hashed name has a different length; in the example, Store at 16 is replaced
                // before key at 7.
                CommandText = CommandText.Substring(0, kvp.Key) 
                    + CommandText.Substring(kvp.Key, kvp.Value.Length).Replace(kvp.Value, KeyStore.Instance.hashColumnName(kvp.Value))
                    + CommandText.Substring(kvp.Key + kvp.Value.Length);
            }
        }
    }
}
