/*
 * Synchronizes bookshelves, using each shelf's name as its identity. getLocallyModified builds the
 * export cache and a name-to-shelf map from modified local shelves. updateLocalShelves reads that
 * map, so it must run after getLocallyModified. updateItems applies incoming shelves by creating,
 * renaming or removing them and refilling their documents, and setUpToDate stamps every name
 * gathered in notRemoved.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Utils.Diag;
using System.Diagnostics;

namespace Ralmetra.Reader.Sync.CustomSync
{
	class ShelfSynchronizer : AbstractSynchronizer
	{
		Dictionary<SyncItemId, ShelfSyncItem> shelvesExport;
		/// <summary>
		/// Modified local shelves keyed by name. Stays null until setupShelves runs.
		/// </summary>
		Dictionary<string, IBookShelf> shelves;
		/// <summary>
		/// Shelf names that setUpToDate will stamp.
		/// </summary>
		List<string> notRemoved = new List<string>();

		internal SyncItemId[] getLocallyModified()
		{
			if (shelvesExport == null)
				setupShelves();
			return getArray(shelvesExport);
		}

		internal AbstractSyncItem getExportItem(SyncItemId id)
		{
			return shelvesExport[id];
		}

		void setupShelves()
		{
			shelves = new Dictionary<string, IBookShelf>();
			shelvesExport = new Dictionary<SyncItemId, ShelfSyncItem>();
			foreach (var shelf in UserItemFactory.Bookshelves.Modified) {
				var saveItem = SyncItemsWrapper.wrap(shelf);
				addToSyncIdCache(shelvesExport, saveItem);
				// Dictionary.Add throws if two modified shelves share a name.
				shelves.Add(shelf.Name, shelf);
				if (!saveItem.Removed)
					notRemoved.Add(shelf.Name);
			}
		}

		/// <summary>
		/// Only ShelvesExport responses whose shelf name is in the map add documents. Responses for
		/// any other name are ignored.
		/// </summary>
		internal void updateLocalShelves(AbstractBookSyncItem[] items)
		{
			var s = Stopwatch.StartNew();
			foreach (var item in items) {
				if (item.Type == CustomSyncType.ShelvesExport) {
					var shel = (ShelfExportResp)item;
					if (shelves.ContainsKey(shel.ShelfName)) {
						var dt = shelves[shel.ShelfName];
						// A paper item needs its exact version, and any other item uses the latest
						// one. A version missing locally is skipped without a log entry.
						var vi = shel.IsPaper ? VersionInfo.getVersionInfo(shel.Id, shel.Version) : VersionInfo.getLatestVersion(shel.Id);
						if (vi != null) {
							dt.addDocument(vi);
							dt.save();
						}
					}
				}
			}
			s.Stop();
		}

		internal void updateItems(AbstractSyncItem[] items)
		{
			foreach (var item in items) {
				if (item.Type == CustomSyncType.Shelf) {
					var shelf = (ShelfSyncItem)item;
					// The incoming UniqueName is looked up as a local shelf name.
					IBookShelf s = UserItemFactory.Bookshelves.getByName(shelf.UniqueName);
					bool isNew = s == null;
					if (isNew) {
						if (shelf.Removed) // skip new removed shelvee
							continue;
						Log.Verbose(this, "creating new shelf: {0}", shelf.UniqueName);
						s = UserItemFactory.CreateBookShelf();
						s.Name = shelf.UniqueName;
						s.save();
					}
					else {
						if (shelf.Removed) {
							Log.Verbose(this, "removing shelf: {0}", shelf.UniqueName);
							s.IsRemoved = true;
							s.save();
							continue;
						}
						// Because Name is set here, the name later added to notRemoved is the new
						// name.
						if (shelf.NewName != null) {
							Log.Verbose(this, "renaming shelf: {0} to {1}", shelf.UniqueName, shelf.NewName);
							s.Name = shelf.NewName;
						}
					}

					// An existing shelf is emptied first, so afterwards it holds exactly the
					// incoming documents that exist locally. A new shelf starts empty.
					if (!isNew)
						s.clear(true);
					foreach (var item2 in shelf.Items) {
						var doc = item2.IsPaper ? VersionInfo.getVersionInfo(item2.Id, item2.Version) : VersionInfo.getLatestVersion(item2.Id);
						if (doc == null) {
							Log.Verbose(this, "attempt to add non existing version id={0}, ver={1} to shelf={2}", item2.Id, item2.Version, s.Name);
							continue;
						}
						s.addDocument(doc);
					}
					s.save();
					notRemoved.Add(s.Name);
				}
			}
		}

		internal void setUpToDate(DateTime now)
		{
			UserItemFactory.Bookshelves.setUpToDate(notRemoved, now);
		}
	}
}
