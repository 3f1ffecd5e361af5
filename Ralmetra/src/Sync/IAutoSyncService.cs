/*
 * Declares an automatic sync service started by one parameterless Init call.
 */
namespace Ralmetra.Sync
{
    public interface IAutoSyncService
    {
        void Init();
    }
}
