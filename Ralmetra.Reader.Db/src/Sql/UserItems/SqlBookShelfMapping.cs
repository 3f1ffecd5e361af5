/*
 * Reads and writes bookshelves and their document links in the BookShelf and BookShelf_Version
 * tables. Every shelf loaded through getList or getOne passes through replaceDefaultShelf. As a
 * result, the built-in shelves with ids 1 to 4 come back as the same shared static instances that
 * TopRated, RecentlyDownloaded, Clipboard and Trash return. For sync, setUpToDate drops the links
 * of removed shelves and then runs the base-class updaters, and clearLocallyRemoved purges removed
 * shelves that are still at version 1. The two map methods group id_version values by shelf, or
 * shelves by id_version, from the same link rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using Ralmetra.Core.Utils.Diag;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
	class SqlBookShelfMapping : SqlSynchronizableItemMapping, IBookShelfMapping
	{
		/// <summary>
		/// Id of the trash shelf as text; it matches the case that replaceDefaultShelf resolves to
		/// the trash instance.
		/// </summary>
		internal const string TRASH_SHELF_ID = "4";
		/// <summary>
		/// Used only by getDefaultBookShelf, which inserts the id into the text instead of binding
		/// it as a parameter.
		/// </summary>
		private static string selectShelfFormat = "SELECT * FROM BookShelf WHERE id = {0}";
		private const string DEFAULT_SHELF_ORDER = "ORDER BY shelf_order ASC";
		/// <summary>
		/// Appended to the modified selector so the built-in shelves 1 to 4 are left out of the
		/// changed list.
		/// </summary>
		private const string EXCLUDE_CONDITION = "AND id > 4";
		/// <summary>
		/// Sorting on removed descending puts removed shelves (removed = 1) ahead of live ones.
		/// </summary>
		private const string SORT_CONDITION = " ORDER BY removed desc";

		#region IBookShelfMapping Members

		/// <summary>
		/// Lists rows flagged is_custom = 1 that are not removed, in ascending shelf_order; an
		/// empty table gives an empty list.
		/// </summary>
		public List<IBookShelf> AllCustom
		{
			get
			{
				using (IDbCommand comm = SqlDocDb.Instance.getCommand())
				{
					comm.CommandText = string.Format(@"SELECT * FROM BookShelf 
                                                 WHERE is_custom = 1 and removed = 0
                                        {0};", DEFAULT_SHELF_ORDER);
					return getList(comm);
				}
			}
		}

		/// <summary>
		/// Changed shelves other than ids 1 to 4, with removed ones first; both conditions reach
		/// the base-class selector as appended text.
		/// </summary>
		public List<IBookShelf> Modified
		{
			get {return getList(getModifiedSelector(EXCLUDE_CONDITION + SORT_CONDITION));}
		}

		/// <summary>
		/// Swaps a non-custom shelf for its static instance: 1 is top rated, 2 downloaded, 3
		/// clipboard, and 4 or any other id the trash. If that static field is still null, the row
		/// just read is returned instead, so a loaded row never maps to null. Custom shelves pass
		/// through unchanged.
		/// </summary>
		private static SqlBookShelfInfo replaceDefaultShelf(SqlBookShelfInfo shelf)
		{
			if (shelf.IsCustom) return shelf;
			switch (shelf.Id)
			{
				case 1: return topRated ?? shelf;
				case 2: return downloaded ?? shelf;
				case 3: return clip ?? shelf;
				default:
				case 4: return trash ?? shelf;
			}
		}

		/// <summary>
		/// Shared built-in shelf objects handed out by the properties below and by
		/// replaceDefaultShelf, so every lookup of ids 1 to 4 yields the same object once these are
		/// set.
		/// </summary>
		internal static SqlBookShelfInfo topRated = new TopRatedShelf();
		internal static SqlBookShelfInfo downloaded = new DownloadedShelf();
		internal static SqlBookShelfInfo clip= new Clipboard();
		internal static SqlBookShelfInfo trash = new TrashShelf();

		/// <summary>
		/// Finds the nearest shelf by shelf_order. With higher set it takes the smallest order at
		/// or above the given one; otherwise it takes the largest order at or below it. For shelves
		/// at orders 1, 3 and 5 and an order of 4, higher gives the shelf at 5 and lower gives the
		/// shelf at 3. An exact match wins either way, and null comes back when no shelf lies on
		/// that side. The read runs under SqlBookShelfInfo.orderLock.
		/// </summary>
		internal IBookShelf getByShelfOrder(int order, bool higher)
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = String.Format("SELECT * FROM BookShelf WHERE shelf_order {0} :ord ORDER BY shelf_order {1} LIMIT 1", higher ? ">=" : "<=", higher ? "asc" : "desc");
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ord", order));

			lock (SqlBookShelfInfo.orderLock)
			{
				return getOne(comm);
			}
		}
		#endregion

		public IBookShelf getById(long id)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM BookShelf WHERE id = :id";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id", id));

				return getOne(comm);
			}
		}

		/// <summary>
		/// A built-in id still comes back as its static instance when that field is already set.
		/// </summary>
		internal static SqlBookShelfInfo getDefaultBookShelf(long id)
		{
			using(IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = String.Format(selectShelfFormat, id);
				return getOne(comm);
			}
		}

		/// <summary>
		/// The name lookup includes removed shelves, which create relies on to revive them.
		/// </summary>
		public IBookShelf getByName(string name)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT * FROM BookShelf WHERE name = :n";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":n", name));

				return getOne(comm);
			}
		}

		/// <summary>
		/// Joins shelves to their BookShelf_Version links and keeps those linked to the given
		/// version, giving the shelves that hold it.
		/// </summary>
		public List<IBookShelf> getAllShelves(VersionInfo vi)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = @"SELECT * FROM BookShelf, BookShelf_Version
                            WHERE id = id_shelf 
                            AND id_version = :ver;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", vi.Id));

				return getList(comm);
			}
		}

		/// <summary>
		/// The ids are shelf names, since GuidColumnName is name. For ids A and B the loop builds "
		/// AND name != :keep_shelf_0 AND name != :keep_shelf_1". With an empty list no exclusion is
		/// added, so every removed shelf loses its links.
		/// </summary>
		public void setUpToDate(List<string> ids, DateTime now)
		{
			IDbCommand comm = getRemoveAfterSyncUpdater(ids);
			StringBuilder sb = new StringBuilder();
			int index = 0;
			foreach (string id in ids)
			{
				string paramName = ":keep_shelf_" + index++;
				sb.AppendFormat(" AND {0} != {1}", GuidColumnName, paramName);
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(paramName, id));
			}
			// The DELETE drops links whose shelf is removed and not kept. It is prepended to the
			// removal updater's own text, so both run as one batch with the links going first.
			comm.CommandText = String.Format(@"DELETE FROM BookShelf_Version
                                        WHERE 0 < (SELECT Count(*)
                                                FROM BookShelf
                                                WHERE id = id_shelf AND removed = 1 {0});
                                        ", sb.ToString()) + comm.CommandText;
			comm.ExecuteNonQuery();

			// The after-sync updater also clears last_sync_name; appending a column works because
			// its text ends in the SET list.
			comm = getAfterSyncUpdater(now);
			comm.CommandText += ", last_sync_name = NULL";
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Removed shelves still at version 1 are deleted together with their links. The links go
		/// first because their subquery finds the shelves through those same rows.
		/// </summary>
		public void clearLocallyRemoved()
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"
                        DELETE FROM BookShelf_Version
                        WHERE id_shelf IN (SELECT id
                                           FROM BookShelf
                                           WHERE removed = 1 AND version = 1);
                        DELETE FROM BookShelf WHERE removed = 1 AND version = 1;";
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Ids above 4 are treated as custom shelves; the built-in ids 1 to 4 are kept.
		/// </summary>
		public void deleteAllCustom()
		{
			IDbCommand comm = SqlDocDb.Instance.getCommand();
			comm.CommandText = @"DELETE FROM BookShelf WHERE id > :min";
			comm.Parameters.Add(SqlDocDb.Instance.getParameter(":min", 4));
			comm.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns null when a live shelf already has this name. A removed shelf of that name is
		/// cleared with clear(false), marked live and returned instead of adding a duplicate.
		/// Otherwise a new SqlBookShelfInfo with only the name set is returned; it is not written
		/// to the database here.
		/// </summary>
		public IBookShelf create(string name)
		{
			IBookShelf orgShelf = getByName(name);
			if (orgShelf != null)
			{
				if (!orgShelf.IsRemoved) return null;
				orgShelf.clear(false);
				orgShelf.IsRemoved = false;
				return orgShelf;
			}
			return new SqlBookShelfInfo { Name = name };
		}

		/// <summary>
		/// Materialises every row and maps built-in ids to their static instances; an empty result
		/// gives an empty list.
		/// </summary>
		internal static List<IBookShelf> getList(IDbCommand comm)
		{
			List<IBookShelf> dbShelves = new List<IBookShelf>();

			using (IDataReader reader = comm.ExecuteReader())
			{
				while (reader.Read())
				{
					dbShelves.Add(replaceDefaultShelf(new SqlBookShelfInfo(reader)));
				}
			}

			return dbShelves;
		}

		/// <summary>
		/// SingleRow reads at most the first row; null when the query finds none.
		/// </summary>
		internal static SqlBookShelfInfo getOne(IDbCommand comm)
		{
			using (IDataReader reader = comm.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleRow))
			{
				if (reader.Read())
				{
					return replaceDefaultShelf(new SqlBookShelfInfo(reader));
				}
			}

			return null;
		}
			#region IBookShelfMapping Members

		public IBookShelf TopRated
		{
			get	{return topRated;}
		}

		public IBookShelf RecentlyDownloaded
		{
			get {return downloaded;}
		}

		/// <summary>
		/// The values come from id_version, so they are the document version ids linked to the
		/// shelf; GetList maps each row through the lambda.
		/// </summary>
		public IEnumerable<long> GetAllDocumentIdsInCollection(long collectionId)
		{
			using (IDbCommand comm = SqlDocDb.Instance.getCommand())
			{
				comm.CommandText = "SELECT id_version FROM BookShelf_Version\r\n" +
							   "WHERE id_shelf = :id_shelf;";
				comm.Parameters.Add(SqlDocDb.Instance.getParameter(":id_shelf", collectionId));

				return GetList(comm, (reader) => SqlDatabase.getValue<long>(reader, "id_version"));
			}
		}

		/// <summary>
		/// Groups each link's id_version under its id_shelf, so shelves without links get no key.
		/// Every value is created as a List&lt;long&gt;, which the cast on the add relies on.
		/// </summary>
		public IDictionary<long, IEnumerable<long>> GetAllDocumentIdsByCollections()
		{
			Dictionary<long, IEnumerable<long>> documentIds = new Dictionary<long, IEnumerable<long>>();

			using (IDbCommand comm = SqlDocDb.instance.getCommand())
			{
				comm.CommandText = "SELECT id_version, id_shelf FROM Bookshelf_Version;";

				using (IDataReader reader = comm.ExecuteReader())
				{
					while (reader.Read())
					{
						long idDoc = SqlDatabase.getValue<long>(reader, "id_version");
						long idShelf = SqlDatabase.getValue<long>(reader, "id_shelf");

						if (!documentIds.ContainsKey(idShelf))
							documentIds[idShelf] = new List<long>();

						(documentIds[idShelf] as List<long>).Add(idDoc);
					}
				}
			}

			return documentIds;
		}

		/// <summary>
		/// The same link rows grouped the other way: each id_version maps to the shelves that hold
		/// it, one entry per link row.
		/// </summary>
		public IDictionary<long, IEnumerable<long>> GetAllCollectionIdsByDocuments()
		{
			Dictionary<long, IEnumerable<long>> collectionIds = new Dictionary<long, IEnumerable<long>>();

			using (IDbCommand comm = SqlDocDb.instance.getCommand())
			{
				comm.CommandText = "SELECT id_version, id_shelf FROM Bookshelf_Version;";

				using (IDataReader reader = comm.ExecuteReader())
				{
					while (reader.Read())
					{
						long idDoc = SqlDatabase.getValue<long>(reader, "id_version");
						long idShelf = SqlDatabase.getValue<long>(reader, "id_shelf");

						if (!collectionIds.ContainsKey(idDoc))
							collectionIds[idDoc] = new List<long>();

						(collectionIds[idDoc] as List<long>).Add(idShelf);
					}
				}
			}

			return collectionIds;
		}

		#endregion

		#region IBookShelfMapping Members


		public IBookShelf Clipboard
		{
			get { return clip;}
		}

		public IBookShelf Trash
		{
			get { return trash;}
		}

		#endregion

		/// <summary>
		/// Table that the base-class selectors and updaters work on.
		/// </summary>
		protected override string TableName
		{
			get { return "BookShelf"; }
		}

		/// <summary>
		/// Because the identifying column is name, setUpToDate compares shelf names against the
		/// kept ids.
		/// </summary>
		protected override string GuidColumnName
		{
			get { return "name"; }
		}
	}
}
