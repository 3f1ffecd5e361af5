namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// Base of the sync steps that run for the sync manager: they report their states through it
    /// and stop at their next check of abort once the user cancels the sync.
    /// </summary>
    internal abstract class AbstractDownloader
    {
        protected readonly SyncManager manager;

        protected volatile bool abort;

        protected AbstractDownloader(SyncManager man, bool abort)
        {
            manager = man;
            this.abort = abort;
            man.OnSyncCancelled += () => this.abort = true;
        }
    }
}
