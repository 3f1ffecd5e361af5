namespace Daltevan.Storage
{
    public interface IStorageDirectory : IStorageItem, IStorageContainer
    {
        IStorageDirectory Parent { get; }
    }
}
