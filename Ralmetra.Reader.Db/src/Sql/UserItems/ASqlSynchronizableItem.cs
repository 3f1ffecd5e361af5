/*
 * Tracks sync state through EditTime: 0 means in step with the last sync, and 1 means never
 * synced. Larger values are milliseconds since the last sync, measured at the latest change.
 * Subclass setters go through propertyEdited, which recomputes EditTime only when the value really
 * changes. setUpToDate records the sync time and resets EditTime to 0.
 */
using System;
using Ralmetra.Core.Utils.Diag;
using System.Diagnostics.Contracts;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    abstract class ASqlSynchronizableItem : ISynchronizableItem
    {
        protected const long DEFAULT_EDIT_TIME = 1;
        protected bool removed = false;


        protected string Tag
        {
            get { return this.GetType().ToString(); }
        }

        public abstract string UniqueId { get; }
        public long EditTime { get; protected set; }
        public long? LastSyncMillis { get; protected set; }

        public bool IsEdited
        {
            get { return EditTime > 0; }
            set { EditTime = 0; }
        }

        public virtual void setUpToDate(DateTime syncDate)
        {
            // Ticks are converted to milliseconds, the unit getEditTime subtracts from.
            LastSyncMillis = syncDate.Ticks / TimeSpan.TicksPerMillisecond;
            EditTime = 0;
        }

        [ContractVerification(false)]
        public bool IsNew
        {
            get { return EditTime == 1; }
        }

        protected long getEditTime()
        {
            if (LastSyncMillis == null)
            {
                return 1;
            }
            // For example, a last sync at 1,000,000 ms and now at 1,005,000 ms gives 5000.
            return (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - LastSyncMillis.Value;
        }

        [ContractVerification(false)]
        internal static long getEditTime(DateTime? last)
        {
            if (last == null)
            {
                return 1;
            }

            return (DateTime.Now.Ticks - last.Value.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        protected T propertyEdited<T>(T val, T oldVal)
        {
            // A change is any case where one side is non-null and unequal to the other; null to
            // null counts as no change.
            if (oldVal != null && !oldVal.Equals(val) || val != null && !val.Equals(oldVal))
            {
                EditTime = getEditTime();
            }
            return val;
        }

        #region ISynchronizableItem Members


        public virtual bool IsRemoved
        {
            get
            {
                return removed;
            }
            set
            {
                // Only a change from not removed to removed updates EditTime; clearing the flag
                // leaves it as it is.
                if (value && value != removed)
                {
                    EditTime = getEditTime();
                }
                removed = value;
            }
        }
        #endregion
    }
}
