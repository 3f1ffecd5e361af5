/*
 * Holds the shared identity and content of a user item: database id, guid, text, name and creation
 * date. Edits to name and text are recorded through propertyEdited. Rows are read by index in
 * SELECT_FIELD_ORDER. Items built in memory start with Id -1 and the current time as creation
 * date.
 */
using System;
using System.Data;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{

    abstract class ASqlUserItem : ASqlSynchronizableItem, IUserItem
    {
        protected internal const string SELECT_FIELD_ORDER = "id, guid, content, version, date_created, last_sync_version, name, removed ";


        protected internal ASqlUserItem(IDataReader row)
        {
            Id = SqlDatabase.getValue<long>(row[0]);
            Guid = SqlDatabase.getValue<string>(row[1]);
            Text = SqlDatabase.getValue<string>(row[2]);

            // Column 3, named version, holds the edit time. Column 5 may be NULL, which means the
            // item was never synced.
            EditTime = SqlDatabase.getValue<long>(row[3]);
            CreationDate = SqlDatabase.getValue<DateTime>(row[4]);
            LastSyncMillis = SqlDatabase.getValueNullable<long>(row[5]);
            // Backing fields are assigned directly, so loading a row does not go through
            // propertyEdited.
            name = SqlDatabase.getValue<string>(row[6]);

            removed = SqlDatabase.getValue<bool>(row[7]);
        }

        /// <summary>
        /// Marks an item with no database row; ASqlDocumentLinkedItem.save assigns a real id when
        /// it sees this value.
        /// </summary>
        protected const long NON_DB_ID = -1;

        public override string UniqueId
        {
            get { return Guid; }
        }

        public abstract void save();

        public long Id
        {
            get;
            protected set;
        }

        public string Guid
        {
            get;
            protected set;
        }

        public DateTime CreationDate
        {
            get;
            protected set;
        }

        string name;
        public virtual string Name
        {
            get { return name; }
            set { this.name = this.propertyEdited<string>(value, name); }
        }

        string text;
        public virtual string Text
        {
            get { return text; }
            set { this.text = this.propertyEdited<string>(value, text); }
        }

        protected ASqlUserItem()
        {
            Id = NON_DB_ID;
            CreationDate = DateTime.Now;
        }

        #region Constructors

        public ASqlUserItem(Guid guid)
            : this(guid.ToString())
        {

        }

        public ASqlUserItem(string guid) : this()
        {
            this.Guid = guid;
        }
        #endregion
    }
}
