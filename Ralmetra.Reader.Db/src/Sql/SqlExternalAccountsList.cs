namespace Ralmetra.Reader.Db.Sql
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a data access layer for SQL database storage.
    /// </summary>
    public class SqlExternalAccountsList : ExternalAccountsList
    {
        private SqlKeyValueStore store;

        /// <summary>
        /// Creates a new <see cref="SqlExternalAccountsList"/> instance associated with the specified key-value store.
        /// </summary>
        public SqlExternalAccountsList(SqlKeyValueStore store)
        {
            this.store = store;

            // The list is created before loading because LoadList appends to the list it is given.
            Accounts = new List<ExternalAccount>();

            store.LoadList( Accounts );
        }

        public override void Save()
        {
            store.SaveList( Accounts );
        }

        public override void DeleteAll()
        {
            // Also empties Accounts through DeleteList.
            this.store.DeleteList( Accounts );
        }
    }
}
