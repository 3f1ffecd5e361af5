using System;

namespace Daltevan.Storage
{
    /// <summary>A file or a directory of a storage (a folder, a zip archive...).</summary>
    public interface IStorageItem
    {
        /// <summary>Path from the storage's root, '/'-separated.</summary>
        string Path { get; }
        string Name { get; }
        long Size { get; }
        DateTimeOffset LastUpdated { get; }
    }
}
