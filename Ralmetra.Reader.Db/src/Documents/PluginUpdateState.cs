/*
 * Two plugin update outcomes, implicitly numbered OK 0 and USE_TEMP_FILE 1.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum PluginUpdateState {
		OK,
		USE_TEMP_FILE
	}
}
