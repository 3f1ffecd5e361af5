using System;

namespace Daltevan.Storage
{
    /// <summary>
    /// A file or a directory of a storage.
    /// </summary>
    public interface IStorageItem
    {
        /// <summary>
        /// The path within the storage.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The last segment of the path.
        /// </summary>
        string Name { get; }

        DateTimeOffset LastUpdated { get; }

        /// <summary>
        /// Bytes of a file; for a directory the bytes of all it holds.
        /// </summary>
        long Size { get; }
    }
}
