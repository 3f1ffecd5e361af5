/*
 * Plugin kinds start at 2, so 0 and 1 name no member.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum PluginType {
		SYNC = 2,
		MARKUP = 3,
		QUERY = 4
	}
}
