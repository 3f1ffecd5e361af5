/*
 * Kinds of resource a permission can cover, with DEFAULT as the zero value.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum PermissionType {
		DEFAULT = 0,
		FILE_SYSTEM = 1,
		USR_SETTINGS = 2,
		USR_FILES = 3,
		DOCS = 4,
		NETWORK = 5,
		APP_SETTINGS = 6,
		PLUGIN_SETTINGS = 7
	}
}
