using System;

namespace Daltevan.Storage
{
    /// <summary>
    /// The root container of a storage; disposing it releases what it holds open.
    /// </summary>
    public interface IStorageProvider : IStorageContainer, IDisposable
    {
        string Combine(string path1, string path2);

        bool IsCaseSensitive { get; }
    }
}
