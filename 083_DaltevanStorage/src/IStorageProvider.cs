using System;

namespace Daltevan.Storage
{
    /// <summary>The root container of a storage.</summary>
    public interface IStorageProvider : IStorageContainer, IDisposable
    {
        string Combine(string path1, string path2);
        bool IsCaseSensitive { get; }
    }
}
