/*
 * Internal enum with a single member, NOTEPAD, set explicitly to 1.
 */
namespace Ralmetra.Reader.Db.Documents {
	enum PlatformExtensions {
		NOTEPAD = 1
	}
}
