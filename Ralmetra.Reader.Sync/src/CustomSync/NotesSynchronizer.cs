/*
 * Moves bookmarks, quotes and notes between local storage and sync items, in both directions.
 * Export is lazy: getLocallyModified builds a per-type dictionary of modified local items the
 * first time that type is asked for, and getExportItem reads from that dictionary, so it must come
 * after getLocallyModified for the same type. Import through updateItems matches each incoming
 * item to a local one by guid, then creates it, updates it or flags it removed, and saves it.
 * Guids of items that are unchanged, or that were exported or imported and not removed, collect in
 * two lists, and setupUpToDate passes both lists to the stores with one timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Sync.CustomSync
{
	class NotesSynchronizer : AbstractSynchronizer
	{
		/// <summary>
		/// Guids of notes that setupUpToDate will stamp. Export, import and markAsUnchanged all add
		/// to it.
		/// </summary>
		List<string> noteGuids = new List<string>();
		/// <summary>
		/// Shared by bookmarks and quotes. setupUpToDate hands it to the bookmark store.
		/// </summary>
		List<string> textItemGuids = new List<string>();

		/// <summary>
		/// Export caches. Each stays null until the setup method for its type runs.
		/// </summary>
		Dictionary<SyncItemId, BookmarkSyncItem> bookmarksExport;
		Dictionary<SyncItemId, NoteSyncItem> notesExport;
		Dictionary<SyncItemId, QuoteSyncItem> quoteExport;

		/// <summary>
		/// The cache is built once per type, and later calls reuse it, so items changed after the
		/// first call are not picked up. Types other than the three listed throw
		/// NotSupportedException.
		/// </summary>
		internal SyncItemId[] getLocallyModified(CustomSyncType type)
		{
			switch (type) {
				case CustomSyncType.Quote:
					{
						if (quoteExport == null)
							setupQoutes();
						return getArray(quoteExport);
					}
				case CustomSyncType.Bookmark:
					{
						if (bookmarksExport == null)
							setupBookmarks();
						return getArray(bookmarksExport);
					}
				case CustomSyncType.Note:
					{
						if (notesExport == null)
							setupNotes();
						return getArray(notesExport);
					}
				default:
					throw new NotSupportedException(type.ToString());
			}
		}

		/// <summary>
		/// Reads from the cache built by getLocallyModified. If that call has not been made for
		/// this type the dictionary is null, and an id that was not exported makes the indexer
		/// throw.
		/// </summary>
		internal AbstractSyncItem getExportItem(SyncItemId id, CustomSyncType type)
		{
			switch (type) {
				case CustomSyncType.Bookmark:
					return bookmarksExport[id];
				case CustomSyncType.Quote:
					return quoteExport[id];
				case CustomSyncType.Note:
					return notesExport[id];
				default:
					throw new NotSupportedException(type.ToString());
			}
		}

		internal void updateItems(AbstractSyncItem[] imported)
		{
			// Each local list is loaded only when the first imported item of its type appears, and
			// is reused for the rest of the batch.
			IEnumerable<IBookmark> localBookmarks = null;
			IEnumerable<INote> localNotes = null;
			IEnumerable<IQuote> localQuotes = null;

			foreach (var item in imported) {
				// A failure on one item is logged and the loop moves on, so a bad item does not
				// stop the batch. Items of any other type match no case and are ignored.
				try {
					switch (item.Type) {
						case CustomSyncType.Bookmark:
							{
								if (localBookmarks == null)
									localBookmarks = UserItemFactory.Bookmarks.GetAll();
								updateBookmark((BookmarkSyncItem)item, localBookmarks);
								break;
							}
						case CustomSyncType.Note:
							{
								if (localNotes == null)
									localNotes = UserItemFactory.Notes.GetAll();
								updateNote((NoteSyncItem)item, localNotes);
								break;
							}
						case CustomSyncType.Quote:
							{
								if (localQuotes == null)
									localQuotes = UserItemFactory.Quotes.GetAll();
								updateQuote((QuoteSyncItem)item, localQuotes);
								break;
							}
					}
				}
				catch (Exception ex) {
					Log.Error("{0} {1}", ex.Message, ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// A Quote id is wrapped as a BookmarkSyncItem, so its guid comes out the same way as a
		/// bookmark's, and it goes into the shared text-item list.
		/// </summary>
		internal void markAsUnchanged(SyncItemId[] ids, CustomSyncType type)
		{
			foreach (var id in ids) {
				switch (type) {
					case CustomSyncType.Bookmark:
					case CustomSyncType.Quote: {
							var item = new BookmarkSyncItem(id);
							textItemGuids.Add(item.UniqueName);
							break;
						}
					case CustomSyncType.Note: {
							var item = new NoteSyncItem(id);
							noteGuids.Add(item.UniqueName);
							break;
						}
					default: {
							throw new NotSupportedException(type.ToString());
						}
				}
			}
		}

		/// <summary>
		/// Call only after export, import and markAsUnchanged have filled the lists.
		/// </summary>
		internal void setupUpToDate(DateTime now)
		{
			UserItemFactory.Notes.setUpToDate(noteGuids, now);
			UserItemFactory.Bookmarks.setUpToDate(textItemGuids, now);
		}

		void updateBookmark(BookmarkSyncItem item, IEnumerable<IBookmark> localBookmarks)
		{
			// A null list falls back to a single guid lookup in the store.
			var bk = localBookmarks != null ?
						localBookmarks.FirstOrDefault(bookmark => bookmark.Guid == item.UniqueName)
						: UserItemFactory.Bookmarks.getByGuid(item.UniqueName);
			if (bk == null) {
				if (item.Removed) // skip newly introduced removed items
					return;
				// A paper item needs its exact version. Any other item uses the newest local
				// version of the book. If neither exists locally, the item is skipped.
				VersionInfo vi = null;
				if (item.IsPaper)
					vi = VersionInfo.getVersionInfo(item.BookId, item.BookVersion);
				else
					vi = VersionInfo.getLatestVersion(item.BookId);
				if (vi == null) {
					Log.Verbose(this, "attempt to add bookmark guid={2} for book, which does not exists locally: id={0}, ver={1}",
						item.BookId, item.BookVersion, item.UniqueName);
					return;
				}
				// A new bookmark whose name is already used in that version is dropped with a
				// warning instead of being duplicated.
				if (UserItemFactory.Bookmarks.exists(vi, item.BookmarkName)) {
					Log.Warning(this, "bookmark with name {0} already exists in {1}", item.BookmarkName, vi.DocumentName);
					return;
				}
				bk = UserItemFactory.CreateBookmark(vi, item.UniqueName);
			}
			Log.Verbose(this, "updating bookmark guid={0}, name={1}", bk.Guid, bk.Name);
			// A removed item only gets its flag set. It keeps its old position and name and is not
			// listed as up to date.
			bk.IsRemoved = item.Removed;
			if (!item.Removed) {
				bk.TextStart = item.PositionInText;
				bk.Name = item.BookmarkName;
				textItemGuids.Add(bk.Guid);
			}
			bk.save();
		}

		void updateQuote(QuoteSyncItem item, IEnumerable<IQuote> localQuotes)
		{
			var qt = localQuotes != null ? localQuotes.FirstOrDefault(quote => quote.Guid == item.UniqueName)
											: UserItemFactory.Quotes.getByGuid(item.UniqueName);
			if (qt == null) {
				if (item.Removed) // skip new removed items
					return;
				VersionInfo vi = null;
				if (item.IsPaper)
					vi = VersionInfo.getVersionInfo(item.BookId, item.BookVersion);
				else
					vi = VersionInfo.getLatestVersion(item.BookId);
				if (vi == null) {
					Log.Verbose(this, "attempt to add quote guid={2} for book, which does not exists locally: id={0}, ver={1}",
						item.BookId, item.BookVersion, item.UniqueName);
					return;
				}
				qt = UserItemFactory.CreateQuote(vi, item.UniqueName);
			}
			Log.Verbose(this, "updating quote guid={0}, text={1}", qt.Guid, qt.Text);
			qt.IsRemoved = item.Removed;
			if (!item.Removed) {
				qt.TextStart = item.PositionInText;
				// A null text gives an empty quote of length 0. Otherwise the length is the
				// character count, so "abc" gives 3.
				qt.Text = item.Text ?? "";
				qt.TextLength = item.Text != null ? item.Text.Length : 0;
				textItemGuids.Add(qt.Guid);
			}
			qt.save();
		}

		void updateNote(NoteSyncItem item, IEnumerable<INote> localNotes)
		{
			var nt = localNotes != null ? localNotes.FirstOrDefault(note => note.Guid == item.UniqueName)
											: UserItemFactory.Notes.getByGuid(item.UniqueName);
			if (nt == null) {
				if (item.Removed) // skip new removed items
					return;
				// Notes are not tied to a book, so a new note needs only its guid and no version
				// lookup.
				nt = UserItemFactory.CreateNote(item.UniqueName);
			}
			Log.Verbose(this, "updating note guid={0}, title={1}", nt.Guid, nt.Name);
			nt.IsRemoved = item.Removed;
			if (!item.Removed) {
				nt.Text = item.Text;
				nt.Name = item.Title;
				noteGuids.Add(nt.Guid);
			}
			nt.save();
		}

		void setupQoutes()
		{
			quoteExport = new Dictionary<SyncItemId, QuoteSyncItem>();
			// Quotes in a manual, or in a document marked local-only, are left out of the export.
			foreach (var quote in UserItemFactory.Quotes.Modified)
				if (!quote.IsInManual && !quote.Document.IsLocalOnly) {
					var saveItem = SyncItemsWrapper.wrap(quote);
					addToSyncIdCache(quoteExport, saveItem);
					// Removed items are still exported, but their guids are not listed as up to
					// date.
					if (!saveItem.Removed)
						textItemGuids.Add(quote.Guid);
				}
		}

		void setupBookmarks()
		{
			bookmarksExport = new Dictionary<SyncItemId, BookmarkSyncItem>();
			foreach (var bookmark in UserItemFactory.Bookmarks.Modified)
				if (!bookmark.IsInManual && !bookmark.Document.IsLocalOnly) {
					var saveItem = SyncItemsWrapper.wrap(bookmark);
					addToSyncIdCache(bookmarksExport, saveItem);
					if (!saveItem.Removed)
						textItemGuids.Add(bookmark.Guid);
				}
		}

		void setupNotes()
		{
			notesExport = new Dictionary<SyncItemId, NoteSyncItem>();
			// Unlike quotes and bookmarks, notes are exported without the manual or local-only
			// filter.
			foreach (var note in UserItemFactory.Notes.Modified) {
				var saveItem = SyncItemsWrapper.wrap(note);
				addToSyncIdCache(notesExport, saveItem);
				if (!saveItem.Removed)
					noteGuids.Add(note.Guid);
			}
		}
	}
}
