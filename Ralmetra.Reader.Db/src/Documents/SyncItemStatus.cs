/*
 * Sync item states, implicitly OK 0, FAILED 1, IN_PROGRESS 2; OK is the default.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum SyncItemStatus {
		OK,
		FAILED,
		IN_PROGRESS,
	}
}
