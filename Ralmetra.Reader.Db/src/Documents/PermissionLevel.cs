/*
 * Two access levels numbered from 1, so the default value 0 names no member.
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum PermissionLevel {
		READ = 1,
		READ_WRITE = 2
	}
}
