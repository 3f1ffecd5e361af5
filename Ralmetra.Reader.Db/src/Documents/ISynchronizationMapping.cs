/*
 * Gives the most recent synchronization record kept in storage.
 */
namespace Ralmetra.Reader.Db.Documents
{
    internal interface ISynchronizationMapping
    {
        SynchronizationInfo getLastSyncInfo();
    }
}
