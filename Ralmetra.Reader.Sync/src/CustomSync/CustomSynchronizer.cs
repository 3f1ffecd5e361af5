/*
 * Runs a two-way sync of book data, reading positions, ratings, shelves and quotes, bookmarks and
 * notes between the local database and a server connection. The main synchronize run works in
 * fixed steps. First it asks the server, for each enabled type, which local ids to export and
 * which to import, and collects the answers in a SyncItemsRequestContainer. It then exports,
 * imports, marks the local items up to date and finally syncs the trash state. Settings read in
 * the constructor decide which types take part, and the docsOnly and shelfOnly flags narrow a run.
 * The abort flag is checked between steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync.Exceptions;

namespace Ralmetra.Reader.Sync.CustomSync
{
	class CustomSynchronizer : AbstractDownloader
	{
		/// <summary>
		/// Each sync type goes to one of these helpers. Rating, Position and BookData go to
		/// bookSynchronizer, Shelf goes to shelfSynchronizer, and Quote, Bookmark and Note go to
		/// notesSynchronizer.
		/// </summary>
		readonly BookInfoSynchronizer bookSynchronizer = new BookInfoSynchronizer();
		readonly ShelfSynchronizer shelfSynchronizer = new ShelfSynchronizer();
		readonly NotesSynchronizer notesSynchronizer = new NotesSynchronizer();

		/// <summary>
		/// These flags are read once, in the constructor, so a settings change during a run does
		/// not affect this instance.
		/// </summary>
		private readonly bool syncBooksMeta;
		private readonly bool syncNotes;
		private readonly bool syncShelves;

		private string Tag { get { return GetType().ToString(); } }

		internal CustomSynchronizer(SyncManager sm, bool abort) : base(sm, abort)
		{
			syncBooksMeta = Db.Config.Instance.SyncSettings.SyncDocumentsMeta;

			syncShelves = Db.Config.Instance.SyncSettings.SyncShelves;

			// Notes follow the notepad document's AutoUpdate flag rather than SyncSettings.
			syncNotes = VersionInfo.Notepad.Document.AutoUpdate;
		}

		/// <summary>
		/// Imports the server's data for a single book version. The server marks the types it holds
		/// for this book in a name: the first unchanged item, read as a NoteSyncItem, has a
		/// UniqueName made of integer type codes joined by underscores, one per import item and in
		/// the same order. A name such as "2_5" gives two types, which are paired with
		/// ImportItems[0] and ImportItems[1].
		/// </summary>
		internal void importOnly(ICoreConnection conn, VersionInfo issue)
		{
			if (issue == null) return;

			// Shelves are not considered here, so the method returns early when neither book data
			// nor notes are enabled.
			if (!syncBooksMeta && !syncNotes) return;

			var bookId = new BookSync(issue.DocumentId, issue.Version).SynchronizationId;

			var resp = conn.GetSyncList(new[] { bookId }, CustomSyncType.All);

			// Without an unchanged item there is no list of types, so nothing is imported.
			if (resp.UnchangedItemsCount == 0) return;

			var itemTypesList = new List<CustomSyncType>();

			// Empty segments are dropped, but a non-numeric segment makes int.Parse throw a
			// FormatException.
			foreach (var s in new NoteSyncItem(resp.UnchangedItems[0]).UniqueName.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
			{
				itemTypesList.Add((CustomSyncType)int.Parse(s));
			}

			var importRequest = new ImportRequest();

			var items = resp.ImportItems;

			// Types are paired with items by index, so the two counts must match.
			if (items.Length != itemTypesList.Count)
				throw new InvalidOperationException("import items count is not correct");

			for (var i = 0; i < items.Length; i++)
			{
				var syncType = itemTypesList[i];

				// Note and Shelf codes reach the default branch and throw.
				switch (syncType)
				{
					case CustomSyncType.Rating:
					case CustomSyncType.Position:
					case CustomSyncType.BookData:
						var book = new BookSync(items[i]);
						importRequest.add(new BookSyncId { Id = book.Id, Version = book.Version }, syncType);
						break;
					case CustomSyncType.Quote:
					case CustomSyncType.Bookmark:
						var ci = new BookmarkSyncItem(items[i]);
						importRequest.add(ci.UniqueName, syncType);
						break;
					default:
						throw new NotSupportedException(syncType.ToString());
				}
			}

			// Passing false for docsOnly and shelfOnly lets every enabled synchronizer apply the
			// imported items.
			importFromServer(conn, importRequest, false, false);
		}

		internal void synchronize(ICoreConnection conn, bool docsOnly, bool fireEvents, bool shelfOnly)
		{
			var swLoop = Stopwatch.StartNew();

			try
			{
				if (abort)
					throw new UserCancelledException();

				if (fireEvents)
					manager.FireEvent(SyncState.StepLoadingUserDataBegin);

				// Captured before any server call and used later as the time stored for each
				// synced kind.
				var syncStartTime = DateTime.Now;

				var syncingData = BuildSyncItemsRequest(conn, docsOnly, shelfOnly);

				if (fireEvents)
					manager.FireEvent(SyncState.StepCallServerSyncList);

				// Export runs first and only when there are items to send. The server's answer
				// updates local book data when book data sync is enabled or docsOnly is set. It
				// updates local shelves when shelf sync is enabled outside a docsOnly run, or
				// whenever shelfOnly is set.
				if (syncingData.ExportItems.Any())
				{
					var sw = Stopwatch.StartNew();
					var exportResult = conn.Export(syncingData.ExportItems.ToList());
					sw.Stop();

					if (abort)
						throw new UserCancelledException();

					if (exportResult.Length != 0)
					{
						if ((syncBooksMeta) || docsOnly)
						{
							bookSynchronizer.updateLocalBookData(exportResult);
						}
						if ((syncShelves && (!docsOnly)) || shelfOnly)
						{
							shelfSynchronizer.updateLocalShelves(exportResult);
						}
					}
				}

				if (fireEvents)
					manager.FireEvent(SyncState.StepCallServerSyncListDone);

				var docIdsModifiedByImport = new List<long>();

				// The import call is also made when there were only exports. importFromServer
				// applies the returned items only if the request itself needs an import.
				if (syncingData.ImportRequest.NeedsImport || syncingData.ExportItems.Any())
				{
					docIdsModifiedByImport = importFromServer(conn, syncingData.ImportRequest, docsOnly, shelfOnly);
				}

				setUpToDate(docsOnly, docIdsModifiedByImport, syncStartTime, shelfOnly);

				// Trash sync runs after every successful pass, including docsOnly and shelfOnly
				// runs.
				SyncTrash(conn);
			}
			catch (UserCancelledException ex)
			{
				// A cancellation is logged and swallowed. setUpToDate has not run by then, so the
				// local items keep their modified state for the next run.
				Log.Warning(this, "exception on custom sync: {0}", ex);
			}
			catch (Exception ex)
			{
				Log.Warning(this, "exception on custom sync: {0}", ex);
				// A protocol error with code 263 records the current time as FullSyncRequested
				// before the exception is rethrown.
				if (ex is ProtocolException && ((ProtocolException)ex).ErrorCode == 263)
				{
					DocDb.Instance.SynchronizationDates.FullSyncRequested = DateTime.Now;
				}

				throw;
			}
			finally
			{
				swLoop.Stop();
			}
		}

		/// <summary>
		/// Sends the documents whose trash state changed since LastTrashSync and applies the
		/// server's trashed and restored lists locally. Any exception is ignored and LastTrashSync
		/// stays unchanged, so the next run searches the same time window again.
		/// </summary>
		private void SyncTrash(ICoreConnection conn)
		{
			// for trash synchronization
			var lastTrashSback = DocDb.Instance.SynchronizationDates.LastTrashSync;

			var srchArgs = new SearchArgument
			{
				OmitManuals = true,
				OmitImportedItems = true,
				IncludeSamples = false,
				TrashSyncTimestamp = lastTrashSback,
				OnlyWithTrashStateChanges = true,
				IncludeTrashedItems = true
			};

			var changedDocs = Ralmetra.Reader.Db.ItemSearch.FindAll(srchArgs);

			// Grouping by DocumentId yields distinct document ids. A document whose items differ
			// in IsTrashed appears in both lists.
			var trashedDocs = changedDocs
				.Where(v => v.IsTrashed)
				.GroupBy(v => v.DocumentId).Select(v => v.Key);
			var restoredDocs = changedDocs
				.Where(v => !v.IsTrashed)
				.GroupBy(v => v.DocumentId).Select(v => v.Key);

			// Materialized once, so the LINQ queries are not evaluated again.
			var trashedDocIds = trashedDocs.ToArray();
			var restoredDocIds = restoredDocs.ToArray();

			try
			{
				var resp = conn.SynchronizeTrash(trashedDocIds, restoredDocIds);

				//search documents or version by server ids and make them trash
				MoveToTrash(resp.TrashedItemIds, true);
				MoveToTrash(resp.RestoredItemIds, false);

				DocDb.Instance.SynchronizationDates.LastTrashSync = DateTime.Now;
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Matches the server ids against the Id of each custom document. It then passes the
		/// distinct LatestVersionId values of the matches to the bookshelf service, removing them
		/// to trash or restoring them depending on the trash flag.
		/// </summary>
		private void MoveToTrash(long[] ids, bool trash)
		{
			var docs = DocumentInfo.AllCustom;

			var bookshelfService = IoCContainer.Instance.Resolve<IBookShelfService>();

			var cat = docs.Where((doc) => ids.Contains(doc.Id)).ToList();

			var serverIds = cat.Select((doc) => doc.LatestVersionId).Distinct().ToList();

			if (trash)
				bookshelfService.RemoveFromShelf(serverIds, true, false);
			else bookshelfService.RestoreFromTrash(serverIds);
		}

		/// <summary>
		/// Calls conn.Import even when the request is empty, but applies the results only when
		/// NeedsImport is true. The returned document ids come from bookSynchronizer and are handed
		/// to setUpToDate by the caller.
		/// </summary>
		List<long> importFromServer(ICoreConnection conn, ImportRequest import, bool docsOnly, bool shelfOnly)
		{
			var sw = Stopwatch.StartNew();
			var serverItems = conn.Import(import);
			var docIdsModifiedByImport = new List<long>();

			if (import.NeedsImport)
			{
				// A shelfOnly run updates shelves alone and returns an empty id list.
				if (shelfOnly)
				{
					shelfSynchronizer.updateItems(serverItems);
					return docIdsModifiedByImport;
				}

				if (syncBooksMeta | docsOnly)
				{
					docIdsModifiedByImport.AddRange(bookSynchronizer.updateItems(serverItems));
				}

				if ((syncShelves) && (!docsOnly))
				{
					shelfSynchronizer.updateItems(serverItems);
				}

				if (syncNotes && !docsOnly)
				{
					notesSynchronizer.updateItems(serverItems);
				}
			}

			sw.Stop();

			return docIdsModifiedByImport;
		}

		/// <summary>
		/// A full run with events, not limited to documents or shelves.
		/// </summary>
		internal void synchronize(ICoreConnection conn)
		{
			synchronize(conn, false, true, false);
		}

		/// <summary>
		/// Marks each synced kind as up to date and stores syncTime as its last sync date. A
		/// shelfOnly run handles shelves alone. A docsOnly run stops after book data, so shelves
		/// and notes keep their previous dates.
		/// </summary>
		void setUpToDate(bool docsOnly, List<long> alreadyUpdatedDocIds, DateTime syncTime, bool shelfOnly)
		{
			if (shelfOnly)
			{
				shelfSynchronizer.setUpToDate(syncTime);
				DocDb.Instance.SynchronizationDates.LastShelvesSync = syncTime;
				return;
			}

			if (syncBooksMeta || docsOnly)
			{
				bookSynchronizer.setUpToDate(alreadyUpdatedDocIds);
				DocDb.Instance.SynchronizationDates.LastSyncDocumentsMeta = syncTime;
			}

			if (docsOnly)
			{
				return;
			}

			if (syncShelves)
			{
				shelfSynchronizer.setUpToDate(syncTime);
				DocDb.Instance.SynchronizationDates.LastShelvesSync = syncTime;
			}

			if (syncNotes)
			{
				notesSynchronizer.setupUpToDate(syncTime);
				DocDb.Instance.SynchronizationDates.LastSyncNotes = syncTime;
			}
		}

		/// <summary>
		/// Builds one server sync list per enabled type and merges them. The order is book types,
		/// then shelves, then the text types, with an abort check between the groups.
		/// </summary>
		SyncItemsRequestContainer BuildSyncItemsRequest(ICoreConnection conn, bool docsOnly, bool shelfOnly)
		{
			var result = new SyncItemsRequestContainer();

			if (shelfOnly && this.syncShelves)
			{
				var syncShelf = BuildSyncItemsForSyncType(conn, CustomSyncType.Shelf, true);
				result.AddSyncItems(syncShelf);

				return result;
			}

			if (syncBooksMeta | docsOnly)
			{
				// Each book type also needs the native library to report support for it.
				if (Platform.Instance.NativeLib.SynchronizesBookMeta)
				{
					var syncBookData = BuildSyncItemsForSyncType(conn, CustomSyncType.BookData);
					result.AddSyncItems(syncBookData);
				}

				if (Platform.Instance.NativeLib.SynchronizesBookPositions)
				{
					var syncBookPosition = BuildSyncItemsForSyncType(conn, CustomSyncType.Position);
					result.AddSyncItems(syncBookPosition);
				}

				if (Platform.Instance.NativeLib.SynchronizesBookRatings)
				{
					var syncRating = BuildSyncItemsForSyncType(conn, CustomSyncType.Rating);
					result.AddSyncItems(syncRating);
				}
			}

			if (abort)
				throw new UserCancelledException();

			if (docsOnly)
				return result;

			if (this.syncShelves)
			{
				var syncShelf = BuildSyncItemsForSyncType(conn, CustomSyncType.Shelf, true);
				result.AddSyncItems(syncShelf);
			}
			else
			{
				// When shelf sync is off, locally removed shelf records are cleared instead of
				// being sent.
				UserItemFactory.Bookshelves.clearLocallyRemoved();
			}

			if (abort)
				throw new UserCancelledException();

			if (this.syncNotes)
			{
				result.AddSyncItems(BuildSyncItemsForSyncType(conn, CustomSyncType.Quote, true));
				result.AddSyncItems(BuildSyncItemsForSyncType(conn, CustomSyncType.Bookmark, true));
				result.AddSyncItems(BuildSyncItemsForSyncType(conn, CustomSyncType.Note, true));
			}
			else
			{
				// When notes sync is off, locally removed notes and document-linked items are
				// cleared instead of being sent.
				clearRemoveNotes();
			}

			if (abort)
				throw new UserCancelledException();

			return result;
		}

		/// <summary>
		/// Each call is one GetSyncList round trip. The server's ExportItems are turned into local
		/// items to upload. Imports are book ids filtered to those present locally when syncText is
		/// false, and unique names when syncText is true. With syncText true, which includes Shelf,
		/// the unchanged items are passed to notesSynchronizer.markAsUnchanged.
		/// </summary>
		SyncItems BuildSyncItemsForSyncType(ICoreConnection conn, CustomSyncType syncType, bool syncText = false)
		{
			var ids = getIdsToSync(syncType);

			var syncResult = conn.GetSyncList(ids, syncType);

			var exportItems = getExportItems(syncResult.ExportItems, syncType);

			var importItems = syncText
				? Enumerable.Empty<BookSyncId>()
				: GetToImportItemsIfExistsLocally(syncResult.ImportItems, syncType);

			var importTextItems = syncText
				? GetToImportTextItems(syncResult.ImportItems, syncType)
				: Enumerable.Empty<string>();

			if (syncText)
			{
				notesSynchronizer.markAsUnchanged(syncResult.UnchangedItems, syncType);
			}

			return new SyncItems(syncType, exportItems, importItems, importTextItems);
		}

		private void clearRemoveNotes()
		{
			UserItemFactory.Notes.clearLocallyRemoved();
			UserItemFactory.DocumentLinkedItems.clearLocallyRemoved();
		}

		/// <summary>
		/// Collects the locally modified ids of the given type. Any type outside the routed ones
		/// throws NotImplementedException.
		/// </summary>
		SyncItemId[] getIdsToSync(CustomSyncType type)
		{
			switch (type)
			{
				case CustomSyncType.Rating:
				case CustomSyncType.Position:
				case CustomSyncType.BookData:
					return bookSynchronizer.getLocallyModified(type);
				case CustomSyncType.Shelf:
					return shelfSynchronizer.getLocallyModified();
				case CustomSyncType.Quote:
				case CustomSyncType.Bookmark:
				case CustomSyncType.Note:
					return notesSynchronizer.getLocallyModified(type);
				default:
					throw new NotImplementedException(type.ToString());
			}
		}

		/// <summary>
		/// Builds one export item per server-requested id, using the synchronizer that owns the
		/// type.
		/// </summary>
		List<AbstractSyncItem> getExportItems(SyncItemId[] ids, CustomSyncType type)
		{
			var result = new List<AbstractSyncItem>();

			foreach (var syncItemId in ids)
			{
				switch (type)
				{
					case CustomSyncType.Rating:
					case CustomSyncType.Position:
					case CustomSyncType.BookData:
						result.Add(bookSynchronizer.getExportItem(syncItemId, type));
						break;
					case CustomSyncType.Shelf:
						result.Add(shelfSynchronizer.getExportItem(syncItemId));
						break;
					case CustomSyncType.Quote:
					case CustomSyncType.Bookmark:
					case CustomSyncType.Note:
						result.Add(notesSynchronizer.getExportItem(syncItemId, type));
						break;
					default:
						throw new NotImplementedException(type.ToString());
				}

			}
			return result;
		}

		/// <summary>
		/// Returned value is a pair: document id and version id that we need just to get locally for given sync id.
		/// </summary>
		IEnumerable<BookSyncId> GetToImportItemsIfExistsLocally(SyncItemId[] ids, CustomSyncType type)
		{
			var result = new List<BookSyncId>();

			foreach (var id in ids)
			{
				// Ebooks are matched on the document id alone. Paper books need the exact version
				// to exist locally.
				var bookSync = new BookSync(id);

				// ignore if ebook, its document & version does not exists locally
				if (!bookSync.IsPaper && !DocumentInfo.exists(bookSync.Id))
					continue;

				// ignore if paper book and version does not exists on a shelf
				if (bookSync.IsPaper && !VersionInfo.exists(bookSync.Id, bookSync.Version))
					continue;

				// Only the three book types are valid here. Any other type throws.
				switch (type)
				{
					case CustomSyncType.Rating:
					case CustomSyncType.Position:
					case CustomSyncType.BookData:
						result.Add(new BookSyncId { Id = bookSync.Id, Version = bookSync.Version });
						break;
					default:
						throw new NotSupportedException(type.ToString());
				}
			}
			return result;
		}

		/// <summary>
		/// Reads each id through the sync item class for its type and keeps its UniqueName. Shelf
		/// ids take this path as well.
		/// </summary>
		IEnumerable<string> GetToImportTextItems(SyncItemId[] ids, CustomSyncType type)
		{
			var result = new List<string>();
			foreach (var id in ids)
			{
				AbstractGuidSyncItem si;
				switch (type)
				{
					case CustomSyncType.Bookmark:
						si = new BookmarkSyncItem(id);
						break;
					case CustomSyncType.Note:
						si = new NoteSyncItem(id);
						break;
					case CustomSyncType.Quote:
						si = new QuoteSyncItem(id);
						break;
					case CustomSyncType.Shelf:
						si = new ShelfSyncItem(id);
						break;
					default:
						throw new NotSupportedException(type.ToString());
				}
				result.Add(si.UniqueName);
			}
			return result;
		}
	}

	/// <summary>
	/// Holds one type's results: items to export, book ids to import and text names to import. The
	/// constructor stores the sequences as passed.
	/// </summary>
	class SyncItems
	{
		public SyncItems(CustomSyncType syncType, IEnumerable<AbstractSyncItem> exportItems, IEnumerable<BookSyncId> importItems, IEnumerable<string> importTextItems)
		{
			ExportItems = exportItems;
			ImportItems = importItems;
			ImportTextItems = importTextItems;
			SyncType = syncType;
		}


		public IEnumerable<AbstractSyncItem> ExportItems { get; }

		public IEnumerable<BookSyncId> ImportItems { get; }

		public IEnumerable<string> ImportTextItems { get; }

		public CustomSyncType SyncType { get; }
	}

	/// <summary>
	/// Gathers the results of all sync types. Export items go into one flat list, and imports are
	/// added to a single ImportRequest tagged with their type.
	/// </summary>
	class SyncItemsRequestContainer
	{
		private readonly List<AbstractSyncItem> _exportItems;
		public SyncItemsRequestContainer() : this(new ImportRequest(), new List<AbstractSyncItem>()) { }

		public SyncItemsRequestContainer(ImportRequest importRequest, List<AbstractSyncItem> exportItems)
		{
			ImportRequest = importRequest;
			_exportItems = exportItems;
		}

		public ImportRequest ImportRequest { get; }

		/// <summary>
		/// Exposes the same underlying list that AddSyncItems appends to.
		/// </summary>
		public IEnumerable<AbstractSyncItem> ExportItems => _exportItems.AsEnumerable();

		public void AddSyncItems(SyncItems items)
		{
			_exportItems.AddRange(items.ExportItems);

			// Both import kinds are added. For any one type, BuildSyncItemsForSyncType leaves one
			// of them empty.
			ImportRequest.AddRange(items.ImportTextItems, items.SyncType);
			ImportRequest.AddRange(items.ImportItems, items.SyncType);
		}
	}
}
