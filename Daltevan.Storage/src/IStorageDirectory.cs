namespace Daltevan.Storage
{
    /// <summary>
    /// A directory is itself a container: paths given to it are relative to it.
    /// </summary>
    public interface IStorageDirectory : IStorageItem, IStorageContainer
    {
        IStorageDirectory Parent { get; }
    }
}
