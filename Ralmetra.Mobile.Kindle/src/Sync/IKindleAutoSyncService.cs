/*
 * Contract for a start-up hook of automatic Kindle synchronisation.
 */
namespace Ralmetra.Mobile.Kindle.Sync
{
	public interface IKindleAutoSyncService
	{
		void Init();
	}
}
