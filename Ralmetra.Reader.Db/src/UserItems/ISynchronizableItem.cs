/*
 * Sync state for user items: edit time, new, edited and removed flags, last sync time, unique id
 * and setUpToDate.
 */
using System;

namespace Ralmetra.Reader.Db.UserItems {
	public interface ISynchronizableItem {
		long EditTime { get; }
		bool IsEdited { get; set; }
		bool IsNew { get; }
		bool IsRemoved { get; set; }
		long? LastSyncMillis { get; }
		void setUpToDate(DateTime syncDate);

		string UniqueId { get; }
	}
}
