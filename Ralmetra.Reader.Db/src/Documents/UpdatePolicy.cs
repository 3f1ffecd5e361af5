/*
 * Two update policies; Always and Defer are aliases equal to REMOVE_OLD (0) and STORE_OLD (1).
 */
namespace Ralmetra.Reader.Db.Documents {
	public enum UpdatePolicy {
		REMOVE_OLD,
		STORE_OLD,
		Always = REMOVE_OLD,
		Defer = STORE_OLD
	}
}
