using System;
using System.Collections.Generic;

namespace Daltevan.Storage
{
    /// <summary>
    /// A named, configured storage: its providers and how it makes URIs of its files. Configured
    /// storages are registered by name.
    /// </summary>
    public abstract class StorageMeta
    {
        private static readonly Dictionary<string, StorageMeta> Registered = new Dictionary<string, StorageMeta>();

        protected StorageMeta(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            Name = name;
        }

        public string Name { get; }

        public abstract Uri BaseUri { get; }

        public abstract IStorageProvider Provider { get; }

        public abstract Async.IAsyncStorageProvider AsyncProvider { get; }

        public abstract bool SupportsLimitedTimeUris { get; }

        public abstract bool SupportsInfiniteTimeUris { get; }

        protected abstract string CreateUri(IStorageFile file, TimeSpan? duration);

        protected abstract string CreateUri(IStorageFile file, ReadUriProperties properties);

        /// <summary>
        /// Registers a storage under its name; a second storage of the same name is refused.
        /// </summary>
        public static void Register(StorageMeta storage)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));
            lock (Registered)
            {
                if (Registered.ContainsKey(storage.Name))
                    throw new InvalidOperationException(string.Format("storage {0} was already registered", storage.Name));
                Registered[storage.Name] = storage;
            }
        }
    }
}
