/*
 * Outcome of a restore in the store code: succeeded, failed, or found no active package.
 */
namespace Ralmetra.Droid.Native.Store
{
	public enum DroidRestoreStatus
	{
		Ok,
		Error,
		NoActivePackage
	}
}
