/*
 * Kinds of sync item, implicitly numbered from PLUGIN 0 to DOC_META 5.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum SyncItemType{
		PLUGIN,
		DOC,
		CORE,
		UPDATER,
		DOC_PART,
		DOC_META,
	}
}
