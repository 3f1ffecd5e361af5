using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.CustomSync
{
	/// <summary>
	/// Synchronizes the data of the books on the device: reading data (dates, progress, access
	/// count and time spent), the last position and the rating. A book is offered for export as the
	/// auto sync sends it; what the server sends back replaces the local values, and the exported
	/// books are marked synchronized afterwards.
	/// </summary>
	class BookInfoSynchronizer : AbstractSynchronizer
	{
		readonly Dictionary<CustomSyncType, Dictionary<SyncItemId, AbstractBookSyncItem>> exports = new Dictionary<CustomSyncType, Dictionary<SyncItemId, AbstractBookSyncItem>>();
		readonly Dictionary<AbstractBookSyncItem, VersionInfo> exportedVersions = new Dictionary<AbstractBookSyncItem, VersionInfo>();

		/// <summary>
		/// Builds the export set of a type on its first call; later calls return the same set.
		/// </summary>
		internal SyncItemId[] getLocallyModified(CustomSyncType type)
		{
			if (!exports.TryGetValue(type, out var cache))
			{
				cache = new Dictionary<SyncItemId, AbstractBookSyncItem>();
				foreach (VersionInfo ver in SyncedBooks())
				{
					AbstractBookSyncItem item = wrap(ver, type);
					if (item != null)
					{
						addToSyncIdCache(cache, item);
						exportedVersions[item] = ver;
					}
				}

				exports[type] = cache;
			}

			return getArray(cache);
		}

		internal AbstractSyncItem getExportItem(SyncItemId id, CustomSyncType type)
		{
			return exports[type][id];
		}

		/// <summary>
		/// The export answer carries the server's totals of the exported reading data; the local
		/// time spent is in them now, so it starts again from zero.
		/// </summary>
		internal void updateLocalBookData(AbstractBookSyncItem[] exportResult)
		{
			foreach (var resp in exportResult.OfType<BookSyncResp>())
			{
				VersionInfo ver = find(resp);
				if (ver == null)
				{
					continue;
				}

				ver.TotalAccessCount = resp.TotalAccessCount;
				ver.TotalTimeSpent = resp.TotalSecondsSpent;
				ver.TimeSpent = 0L;
				ver.save();
			}
		}

		/// <summary>
		/// Applies the imported book items; returns the ids of the documents it changed, which
		/// setUpToDate then leaves alone.
		/// </summary>
		internal IEnumerable<long> updateItems(AbstractSyncItem[] imported)
		{
			var changed = new List<long>();
			foreach (var item in imported.OfType<AbstractBookSyncItem>())
			{
				try
				{
					VersionInfo ver = find(item);
					if (ver == null)
					{
						continue;
					}

					switch (item.Type)
					{
						case CustomSyncType.BookData:
							var data = (BookSync)item;
							ver.StartDate = data.StartDate ?? ver.StartDate;
							ver.EndDate = data.EndDate ?? ver.EndDate;
							ver.Progress = Math.Max(ver.Progress, data.Progress);
							ver.setAccessCountSynchronized();
							break;
						case CustomSyncType.Position:
							ver.LastAccessPosition = ((SimpleBookSync)item).Value;
							break;
						case CustomSyncType.Rating:
							ver.UserRating = (int?)((SimpleBookSync)item).Value;
							ver.setRatingSynchronized();
							break;
						default:
							continue;
					}

					ver.save();
					changed.Add(ver.DocumentId);
				}
				catch (Exception ex)
				{
					Log.Error("{0} {1}", ex.Message, ex.StackTrace);
				}
			}

			return changed;
		}

		/// <summary>
		/// The exported books the import did not change are marked synchronized: their access
		/// count and rating edit are sent.
		/// </summary>
		internal void setUpToDate(List<long> alreadyUpdatedDocIds)
		{
			foreach (var exported in exportedVersions.Where(e => !alreadyUpdatedDocIds.Contains(e.Value.DocumentId)))
			{
				VersionInfo ver = exported.Value;
				if (exported.Key.Type == CustomSyncType.BookData)
				{
					ver.setAccessCountSynchronized();
				}
				else if (exported.Key.Type == CustomSyncType.Rating)
				{
					ver.setRatingSynchronized();
				}

				ver.save();
			}
		}

		/// <summary>
		/// The books whose data is synchronized: neither manuals, imported files, samples, platform
		/// extensions nor catalogue entries, and not kept on this device only.
		/// </summary>
		static IEnumerable<VersionInfo> SyncedBooks()
		{
			var args = new SearchArgument
			{
				OmitManuals = true,
				OmitImportedItems = true,
				OmitPlatformExtension = true,
				IncludeSamples = false,
				DetailsLevel = Retrieval.ALL
			};
			return ItemSearch.FindAll(args).Where(v => !v.IsCatalogueShortcut && !v.IsOrderedItem && !v.Document.IsLocalOnly);
		}

		/// <summary>
		/// The export item of a type for a book, or null when the book has nothing of that type:
		/// reading data once it was opened, the position once there is one, the rating once it was
		/// edited.
		/// </summary>
		static AbstractBookSyncItem wrap(VersionInfo ver, CustomSyncType type)
		{
			switch (type)
			{
				case CustomSyncType.BookData:
					return ver.TotalAccessCount > 0 && ver.LastAccess.HasValue ? SyncItemsWrapper.wrap(ver, ver.LastMetaSync) : null;
				case CustomSyncType.Position:
					if (!ver.LastAccessPosition.HasValue || !ver.LastAccess.HasValue)
					{
						return null;
					}

					return new SimpleBookSync(ver.DocumentId, ver.Version, CustomSyncType.Position)
					{
						Value = ver.LastAccessPosition,
						ModificationTimestamp = SyncItemsWrapper.wrap(ver, ver.LastMetaSync).ModificationTimestamp
					};
				case CustomSyncType.Rating:
					return ver.UserRatingEdited.HasValue
						? new SimpleBookSync(ver.DocumentId, ver.Version, CustomSyncType.Rating) { Value = ver.UserRating, ModificationTimestamp = ver.UserRatingEdited.Value }
						: null;
				default:
					throw new NotSupportedException(type.ToString());
			}
		}

		static VersionInfo find(AbstractBookSyncItem item)
		{
			return VersionInfo.getVersionInfo(item.Id, item.Version) ?? VersionInfo.getLatestVersion(item.Id);
		}
	}
}
