namespace Daltevan.Storage.Async
{
    /// <summary>
    /// The asynchronous access to a storage, for storages that have one (StorageMeta.AsyncProvider).
    /// </summary>
    public interface IAsyncStorageProvider
    {
    }
}
