/*
 * Keeps one book shelf as a row of the BookShelf table, with its documents as version links in
 * BookShelf_Version. The id counter and the first and last visible display orders are static,
 * shared by all instances under orderLock, and init loads them from the database on first use.
 * Adding or removing documents only fills two pending sets; save writes the shelf row and then
 * hands those sets to CachedShelves along with persistBookShelfVersions, which writes the link
 * rows. A removed shelf gets a random order at or above REMOVE_SHELVES_ORDER, which keeps it out
 * of the visible ordering. Moving a shelf up or down swaps orders with its nearest visible
 * neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Reader.Db.Documents;
using System.Data;
using System.Diagnostics;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Cache;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	internal class SqlBookShelfInfo : ASqlSynchronizableItem, IBookShelf
	{
		internal const string TRASH_SHELF_ID = "4";
        /// <summary>
        /// lowest id for a custom shelf
        /// should be divisable by 10
        /// </summary>
		internal const int MIN_CUSTOM_SHELF_ID = 100;
		/// <summary>
		/// Guards nextId, initialized, firstBookShelfOrder and lastBookShelfOrder; every call of
		/// init in this class is made while holding it.
		/// </summary>
		internal static readonly object orderLock = new object();
        private static bool initialized = false;
		private static long nextId;
		/// <summary>
		/// Lowest and highest order among visible shelves; shelves placed at the front take
		/// firstBookShelfOrder minus one, and moveLast takes lastBookShelfOrder plus one.
		/// </summary>
		internal static int firstBookShelfOrder = 0;
		internal static int lastBookShelfOrder = 0;
		/// <summary>
		/// Orders at or above this value mark removed shelves; init and moveToOrder ignore them.
		/// </summary>
		private const int REMOVE_SHELVES_ORDER = 10000000;

		/// <summary>
		/// Runs once; the caller must hold orderLock because initialized is set only after both
		/// queries finish.
		/// </summary>
		private static void init()
		{
			if (initialized)
				return;
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = "SELECT MAX(id) FROM BookShelf;";
			long? max = SqlDatabase.getValueNullable<long>(comm.ExecuteScalar());
			// Custom ids start at MIN_CUSTOM_SHELF_ID: with a max id of 57 or an empty table
			// nextId becomes 100, and with a max id of 130 it becomes 131.
			if (max.HasValue && max.Value >= MIN_CUSTOM_SHELF_ID)
			{
				nextId = max.Value + 1;
			}
			else
			{
				nextId = MIN_CUSTOM_SHELF_ID;
			}

			const string sqlMaxShelfOrder = @"SELECT Min(shelf_order), Max(shelf_order) 
                                FROM BookShelf WHERE shelf_order < {0}";
			comm.CommandText = string.Format(sqlMaxShelfOrder, REMOVE_SHELVES_ORDER);
			// An aggregate query with no GROUP BY returns exactly one row, so Read succeeds even
			// when the table is empty.
			using (IDataReader r = comm.ExecuteReader(CommandBehavior.SingleRow))
			{
				if (r.Read())
				{
					firstBookShelfOrder = SqlDatabase.getValue<int>(r[0]);
					lastBookShelfOrder = SqlDatabase.getValue<int>(r[1]);
				}
			}
			initialized = true;
		}

		/// <summary>
		/// Hands out the current counter and advances it under the lock, so two callers never get
		/// the same id; e.g. nextId 131 returns 131 and leaves 132.
		/// </summary>
		private static long NextId
		{
			get
			{
				lock (orderLock)
				{
					init();
					long id = nextId;
					nextId++;
					return id;
				}
			}
		}

		/// <summary>
		/// With higher set it returns the shelf with the smallest order at or above order,
		/// otherwise the one with the largest order at or below it; it returns null if there is
		/// none. Removed shelves can match, so callers must check the result.
		/// </summary>
		internal static SqlBookShelfInfo getByShelfOrder(int order, bool higher)
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = string.Format("SELECT * FROM BookShelf WHERE shelf_order {0} :ord ORDER BY shelf_order {1} LIMIT 1",
				higher ? ">=" : "<=",
				higher ? "asc" : "desc");
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ord", order));
			lock (orderLock)
			{
				return SqlBookShelfMapping.getOne(comm);
			}
		}

		/// <summary>
		/// Picks a value in [REMOVE_SHELVES_ORDER, Int32.MaxValue), which keeps the shelf past
		/// every visible order.
		/// </summary>
		private int getRemovedShelfOrder()
		{
			Random rnd = new Random((int)System.DateTime.Now.Ticks);
			return rnd.Next(REMOVE_SHELVES_ORDER, Int32.MaxValue);
		}

		/// <summary>
		/// While the shelf is renamed, its identity stays the name from the last sync.
		/// </summary>
		public override string UniqueId
		{
			get
			{
				return IsRenamed ? LastSyncName : Name;
			}
		}
		public long Id { get; protected set; }
		protected string name;
		/// <summary>
		/// Name of bookshelf
		/// </summary>
		public string Name
		{
			get { return name; }
			set
			{
				// propertyEdited decides the value actually stored. On the first change since the
				// last sync the old name goes into LastSyncName, and later renames keep it: "A" to
				// "B" to "C" leaves LastSyncName "A".
				string newVal = this.propertyEdited(value, name);
				if (newVal != name)
				{
					if (!IsRenamed)
					{
						LastSyncName = name;
					}
					name = newVal;
				}
			}
		}

		/// <summary>
		/// Name of bookshelf at last syncing
		/// </summary>
		public string LastSyncName { get; internal set; }
		public bool IsRenamed
		{
			get
			{
				return !string.IsNullOrEmpty(LastSyncName);
			}
		}
		/// <summary>
		/// True if bookshelf is custom, user can add/remove documents
		/// False for system bookshelf, user can only view documents
		/// Only custom bookshelves can be deleted
		/// </summary>
		public bool IsCustom { get; protected set; }

		/// <summary>
		/// Order in which book shelves are displayed
		/// </summary>
		public int Order { get; protected set; }

		/// <summary>
		/// Only deleted bookshelves can be purged
		/// </summary>
		public override bool IsRemoved
		{
			get
			{
				return base.IsRemoved;
			}
			// Removing clears the cached content and moves the shelf into the removed range;
			// restoring places it before the current first shelf. Neither case saves.
			set
			{
				base.IsRemoved = value;
				if (value)
				{
					//Clear shelves cache
					var cache = new CachedShelves();
					cache.clearShelfContent(Id);
				}

				lock (orderLock)
				{
					init();
					if (value)
					{
						Order = getRemovedShelfOrder();
						return;
					}
					Order = --firstBookShelfOrder;
				}
			}
		}

		/// <summary>
		/// True if this is first shelf visible to user
		/// </summary>
		public bool IsFirst
		{
			get
			{
				lock (orderLock)
				{
					init();
					// This check uses <= and IsLast uses >=, so an order beyond the tracked bounds
					// still counts as first or last.
					return Order <= firstBookShelfOrder;
				}
			}
		}

		/// <summary>
		/// True if this is last shelf visible to user
		/// </summary>
		public bool IsLast
		{
			get
			{
				lock (orderLock)
				{
					init();
					return Order >= lastBookShelfOrder;
				}
			}
		}

		/// <summary>
		/// A lower order means higher on the list. Gaps are skipped because the lookup finds the
		/// nearest shelf at or below Order-1; if there is none, nothing moves.
		/// </summary>
		public void moveUp()
		{
			lock (orderLock)
			{
				init();
				int destOrder = Order - 1;
				moveToOrder(destOrder, true);
			}
		}

		public void moveDown()
		{
			lock (orderLock)
			{
				init();
				int destOrder = Order + 1;
				moveToOrder(destOrder, false);
			}
		}

		/// <summary>
		/// Takes a new order in front of the current first shelf instead of swapping, so the other
		/// shelves keep their orders.
		/// </summary>
		public void moveFirst()
		{
			lock (orderLock)
			{
				init();
				if (Order != firstBookShelfOrder)
				{
					Order = --firstBookShelfOrder;
					save();
				}
			}
		}

		public void moveLast()
		{
			lock (orderLock)
			{
				init();
				if (Order != lastBookShelfOrder)
				{
					Order = ++lastBookShelfOrder;
					save();
				}
			}
		}

		/// <summary>
		/// The neighbour is searched in the direction of the move, and it is swapped only if it is
		/// visible.
		/// </summary>
		private void moveToOrder(int destOrder, bool up)
		{
			SqlBookShelfInfo other = getByShelfOrder(destOrder, !up);
			if (other != null && other.Order < REMOVE_SHELVES_ORDER)
			{
				swapWith(other);
			}
		}

		private void swapWith(SqlBookShelfInfo other)
		{
			int myOrder = Order;
			int otherOrder = other.Order;
			Order = lastBookShelfOrder + 1;
			save();
			other.Order = myOrder;
			other.save();

			Order = otherOrder;
			save();
		}

		/// <summary>
		/// Only the latest version of the document is checked.
		/// </summary>
		public virtual bool Contains(DocumentInfo di)
		{
			if (di == null)
			{
				return false;
			}
			return this.Contains(di.LatestVersion);
		}

		public bool Contains(long versionId)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT COUNT(id_shelf) 
							FROM BookShelf_Version
							WHERE id_version = :ver AND id_shelf = :id";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", versionId));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
				return SqlDatabase.getValue<int>(comm.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// number of documents in bookshelf
		/// </summary>
		public virtual int Count
		{
			// The stored count is adjusted by pending edits: 5 stored, 2 pending adds and 1
			// pending delete gives 6.
			get
			{
				using (IDbCommand comm = SqlDocDb.Instance.getCommand())
				{
					comm.CommandText = @"SELECT COUNT(id_shelf) 
							FROM BookShelf_Version
							WHERE id_shelf = :id;";
					comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
					lock (versionsAdded)
					{
						return SqlDatabase.getValue<int>(comm.ExecuteScalar())
							+ versionsAdded.Count
							- versionsDeleted.Count;
					}
				}
			}
		}

		/// <summary>
		/// Queries only stored links, so pending additions and deletions are not seen.
		/// </summary>
		public virtual bool Contains(VersionInfo vi)
		{
			if (vi == null)
			{
				return false;
			}
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT COUNT(id_shelf) 
							FROM BookShelf_Version
							WHERE id_version = :ver AND id_shelf = :id";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", vi.Id));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
				return SqlDatabase.getValue<int>(comm.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// Pending changes keyed by version id. Both dictionaries are locked through versionsAdded,
		/// and a version is never in both.
		/// </summary>
		readonly Dictionary<long, VersionInfo> versionsAdded = new Dictionary<long, VersionInfo>();
		readonly Dictionary<long, VersionInfo> versionsDeleted = new Dictionary<long, VersionInfo>();

		/// <summary>
		/// Returns false for null or for a version already pending addition; the database is not
		/// checked. A pending delete of the same version is cancelled, and EditTime is refreshed.
		/// </summary>
		public virtual bool addDocument(VersionInfo ver)
		{
			lock (versionsAdded)
			{
				if (ver == null || versionsAdded.ContainsKey(ver.Id))
				{
					return false;
				}
				versionsAdded.Add(ver.Id, ver);
				versionsDeleted.Remove(ver.Id);
			}
			this.EditTime = this.getEditTime();
			return true;
		}

		/// <summary>
		/// Mirrors addDocument: it cancels a pending add and returns false for null or an already
		/// pending delete.
		/// </summary>
		public virtual bool delDocument(VersionInfo ver)
		{
			lock (versionsAdded)
			{
				if (ver == null || versionsDeleted.ContainsKey(ver.Id))
				{
					return false;
				}
				versionsDeleted.Add(ver.Id, ver);
				versionsAdded.Remove(ver.Id);
			}
			this.EditTime = this.getEditTime();
			return true;
		}

		public virtual void addAllDocumentVersions(DocumentInfo doc)
		{
			foreach (VersionInfo ver in doc.Versions)
			{
				this.addDocument(ver);
			}
		}

		/// <summary>
		/// The other shelf is saved here, but this shelf only gets its new name in memory, so the
		/// caller must save it.
		/// </summary>
		public void swapName(IBookShelf other)
		{
			if (other == null)
				return;
			// Other must be a SqlBookShelfInfo or the cast throws. Both shelves go through Name
			// and record the rename.
			SqlBookShelfInfo sqlOther = (SqlBookShelfInfo)other;
			string otherName = other.Name;
			sqlOther.Name = name;
			sqlOther.save();
			Name = otherName;
		}

        /// <summary>
        /// Shelf-content cache used by clear and saveBookShelfVersions.
        /// </summary>
        readonly CachedShelves cache = new CachedShelves();

        /// <summary>
        /// Clears pending edits after the cache clears and persists, so unsaved additions and
        /// deletions are dropped. With leaveManuals, persistClear keeps the links of manual and
        /// platform-extension versions, as the cache does.
        /// </summary>
        public void clear(bool leaveManuals)
		{
            cache.clearContent(Id, leaveManuals,
                () =>
                {
                    persistClear(leaveManuals);
                });

			// Pending edits are dropped only after the cache and the database have been cleared.
			lock (versionsAdded)
			{
				versionsAdded.Clear();
				versionsDeleted.Clear();
			}
		}
        /// <summary>
        /// Runs as the callback that clear passes to cache.clearContent.
        /// </summary>
        private void persistClear(bool leaveManuals)
        {
            using (IDbCommand comm = SqlDocDb.Instance.getCommand())
            {
                comm.CommandText = @"DELETE FROM BookShelf_Version
                                 WHERE id_shelf = :id";
                if (leaveManuals)
                {
                    // A manual is known by its file name, a platform extension by its negative
                    // document id (VersionInfo.IsManual, IsPlatformExtension).
                    comm.CommandText += @" AND id_version NOT IN (SELECT id FROM Version
                                 WHERE file_name IN (:manual_pl, :manual_en) OR id_document < :ext)";
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":manual_pl", "manual-pl"));
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":manual_en", "manual-en"));
                    // Boxed: a bare 0 would take the DbType overload and bind no value.
                    comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ext", (object)0));
                }
                comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
                comm.ExecuteNonQuery();
            }
        }

        #region ctor
        /// <summary>
        /// An Id of -1 marks an unsaved shelf; save then assigns a new id and a front position.
        /// </summary>
        public SqlBookShelfInfo()
        {
            Id = -1;
            this.IsCustom = true;
        }

        internal SqlBookShelfInfo(IDataReader row)
        {
            this.Id = SqlDatabase.getValue<long>(row["id"]);
            // The fields are set directly, so loading a row records no rename and does not trigger
            // the IsRemoved side effects.
            this.name = SqlDatabase.getValue<string>(row["name"]);
            this.EditTime = SqlDatabase.getValue<long>(row["version"]);
            this.LastSyncMillis = SqlDatabase.getValueNullable<long>(row["last_sync_version"]);
            this.IsCustom = SqlDatabase.getValue<bool>(row["is_custom"]);
            this.Order = SqlDatabase.getValue<int>(row["shelf_order"]);
            this.LastSyncName = SqlDatabase.getValue<string>(row["last_sync_name"]);
            this.removed = SqlDatabase.getValue<bool>(row["removed"]);
        }

        /// <summary>
        /// Assigning through Name runs propertyEdited and rename tracking. Because the Id is given,
        /// save keeps this order rather than assigning one.
        /// </summary>
        public SqlBookShelfInfo(long id, string name, int order)
        {
            this.Id = id;
            this.Name = name;
            this.Order = order;
            this.IsCustom = true;
        }
        #endregion

        public virtual void save()
		{
			Stopwatch sw = Stopwatch.StartNew();
			// A new shelf gets its id and its front position before the row is written.
			if (Id == -1)
			{
				Id = NextId;
				lock (orderLock)
				{
					init();
					Order = --firstBookShelfOrder;
				}
			}

			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				// REPLACE overwrites any existing row with the same id, so the same statement
				// serves both insert and update.
				comm.CommandText = @"REPLACE INTO BookShelf (id, version, name, last_sync_version, is_custom, shelf_order, last_sync_name, removed)
							VALUES (:id, :ver, :name, :last, :custom, :order, :last_name, :rem);";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", Id));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", EditTime));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":name", Name));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":last", LastSyncMillis));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":custom", IsCustom));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":order", Order));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":last_name", LastSyncName));
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":rem", IsRemoved));
				comm.ExecuteNonQuery();
			}
			saveBookShelfVersions();
		}

		/// <summary>
		/// Writes a link for each listed version, stamping each one with the time at its turn, so
		/// later list items get equal or later dates. Existing links are overwritten with the new
		/// date.
		/// </summary>
		public virtual void SaveOrder(List<VersionInfo> versions)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"REPLACE INTO BookShelf_Version (id_shelf, id_version, assingment_date)
							VALUES (:shelf, :version, :date);";
				comm.Prepare();
				foreach (VersionInfo ver in versions)
				{
					DateTime date = DateTime.Now;
					comm.Parameters.Add(SqlDocDb.Instance.getParameter(":shelf", Id));
					comm.Parameters.Add(SqlDocDb.Instance.getParameter(":version", ver.Id));
					comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", date));
					comm.ExecuteNonQuery();
					// The parameters are cleared on each pass so the next version binds fresh
					// values.
					comm.Parameters.Clear();
				}
			}
		}

		protected void saveBookShelfVersions()
		{
			Stopwatch sw = Stopwatch.StartNew();
            // The cache receives the pending sets and calls persistBookShelfVersions to write
            // them.
            cache.updateShelfContent(Id, versionsDeleted, versionsAdded, persistBookShelfVersions);
		}

        private void persistBookShelfVersions()
		{
			Stopwatch sw = Stopwatch.StartNew();
			using (IDbCommand comm = SqlDocDb.Instance.getCommand(true))
			{
				comm.CommandText = @"DELETE FROM BookShelf_Version
							WHERE id_shelf = :shelf AND id_version = :ver";
				comm.Prepare();
				lock (versionsAdded)
				{
					// Deletions run before additions; the sets are disjoint, so the order between
					// them does not matter, and each set is cleared once written.
					foreach (long id in versionsDeleted.Keys)
					{
						comm.Parameters.Add(SqlDocDb.Instance.getParameter(":shelf", Id));
						comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", id));
						comm.ExecuteNonQuery();
						comm.Parameters.Clear();
					}
					versionsDeleted.Clear();

					comm.CommandText = @"REPLACE INTO BookShelf_Version (id_shelf, id_version, assingment_date)
							VALUES (:shelf, :version, :date);";
					// The command is re-prepared because its text changed after the delete loop.
					comm.Prepare();
					foreach (long id in versionsAdded.Keys)
					{
						comm.Parameters.Add(SqlDocDb.Instance.getParameter(":shelf", Id));
						comm.Parameters.Add(SqlDocDb.Instance.getParameter(":version", id));
						comm.Parameters.Add(SqlDocDb.Instance.getParameter(":date", DateTime.Now));
						comm.ExecuteNonQuery();
						comm.Parameters.Clear();
					}

					versionsAdded.Clear();
				}
			}
		}

		public override void setUpToDate(DateTime syncDate)
		{
			base.setUpToDate(syncDate);
			//Last sync name must be reset after sync and not in beginSyncable
			LastSyncName = null;
		}
	}
}
