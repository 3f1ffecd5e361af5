using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using static Daltevan.Storage.Configuration.StorageConfiguration;

namespace Daltevan.Storage.Configuration
{
    /// <summary>
    /// Loads storage configurations.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// Creators are keyed by storage type name and matched case-insensitively, so "fs" and "FS"
        /// share one entry. Every read and write is done under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<string, Func<IDictionary<string, string>, string, string, StorageMeta>> CustomCreators = new Dictionary<string, Func<IDictionary<string, string>, string, string, StorageMeta>>(StringComparer.InvariantCultureIgnoreCase);

        // do not fail creating storages for unknown types (for further creators to manage)
        public static bool IgnoreUnknownStorageTypes { get; set; }

        /// <summary>
        /// Plugs a storage configuration creator onto a storage type.
        /// </summary>
        /// <param name="type">The storage type.</param>
        /// <param name="storageCreator">The storage configuration creator.</param>
        /// <remarks>
        /// <para>The <see cref="Loader"/> class provides multiple <c>Configure()</c> methods which contain the actual implementation of
        /// configuring storages. By default, all predefined types (<see cref="Daltevan.Storage.Configuration.StorageConfiguration.StorageType"/>) are supported. These methods cannot
        /// be modified, but this means that alternative implementations could be provided for these types. This method is used to plug implementation to anything we want, and can therefore also be
        /// used to replace the default implementations.</para>
        /// <para>The function gets a configuration dictionary, the name and the base path, and is supposed to return a configured storage.</para>
        /// </remarks>
        public static void Plugin(StorageType type, Func<IDictionary<string, string>, string, string, StorageMeta> storageCreator)
        {
            // Predefined types are stored under their enum name, so a creator for StorageType.FS
            // is found under "FS" and also under any casing of it.
            if (storageCreator == null) throw new ArgumentOutOfRangeException("storageCreator");

            Register(type.ToString(), storageCreator);
        }

        /// <summary>
        /// Plugs a storage configuration creator onto a storage type.
        /// </summary>
        /// <param name="storageTypeName">The name of the storage type.</param>
        /// <param name="storageCreator">The storage configuration creator.</param>
        /// <remarks>
        /// <para>The <see cref="Loader"/> class provides multiple <c>Configure()</c> methods which contain the actual implementation of
        /// configuring storages. By default, all predefined types (<see cref="Daltevan.Storage.Configuration.StorageConfiguration.StorageType"/>) are supported. These methods cannot
        /// be modified, but this means that alternative implementations could be provided for these types. This method is used to plug implementation to anything we want, and can therefore also be
        /// used to replace the default implementations.</para>
        /// <para>The function gets a configuration dictionary, the name and the base path, and is supposed to return a configured storage.</para>
        /// </remarks>
        public static void Plugin(string storageTypeName, Func<IDictionary<string, string>, string, string, StorageMeta> storageCreator)
        {
            // Whitespace-only names are refused because they could never appear as a storage type
            // in the configuration.
            if (string.IsNullOrWhiteSpace(storageTypeName)) throw new ArgumentOutOfRangeException("storageTypeName", storageTypeName, "must not be null or whitespace");
            if (storageCreator == null) throw new ArgumentOutOfRangeException("storageCreator");

            Register(storageTypeName, storageCreator);
        }

        /// <summary>
        /// Only one creator is allowed per type name. Registering a second one for the same name
        /// throws instead of replacing the first.
        /// </summary>
        private static void Register(string type, Func<IDictionary<string, string>, string, string, StorageMeta> func)
        {
            // The lock keeps a concurrent Configure from reading the dictionary while a
            // registration is being added.
            lock (CustomCreators)
            {
                // Because the dictionary ignores case, this check also rejects a name that differs
                // from an existing one only in casing.
                if (CustomCreators.ContainsKey(type))
                {
                    throw new InvalidOperationException(string.Format("storage {0} was already registered", type));
                }

                CustomCreators[type] = func;
            }

            // The log call runs outside the lock so that logging never extends how long the lock
            // is held.
            Logger.Root.Debug(string.Format("registered custom config loader for {0} provider", type));
        }

        /// <summary>
        /// Configures a storages.
        /// </summary>
        /// <param name="type">The storage type.</param>
        /// <param name="name">The storage name.</param>
        /// <param name="basePath">The storage base path.</param>
        /// <param name="config">The storage (additional) configuration.</param>
        /// <returns>The configured storage.</returns>
        public static StorageMeta Configure(string type, string name, string basePath, IDictionary<string, string> config)
        {
            // Name and base path must be non-empty. GetBase returns an empty string when no base
            // key is present, so such a storage fails here unless its creator is reached some
            // other way.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(basePath)) throw new ArgumentNullException("basePath");
            if (config == null) throw new ArgumentNullException("config");


            Func<IDictionary<string, string>, string, string, StorageMeta> fn;

            // Only the lookup happens under the lock. The creator is invoked after the lock is
            // released, so a slow creator never blocks registrations.
            lock (CustomCreators)
            {
                CustomCreators.TryGetValue(type.ToString(), out fn);
            }

            // A null result from the lookup means no creator is registered for this type.
            if (fn != null)
            {
                Logger.Root.Debug(string.Format("using custom loader for {0} provider", type));
                return fn(config, name, basePath);
            }

            // When unknown types are ignored, null is returned instead of throwing. SetupStorage
            // then logs the null result and skips registration.
            if (!IgnoreUnknownStorageTypes)
            {
                throw new ArgumentOutOfRangeException("type", type, "unknown storage type");
            }
            else
            {
                Logger.Root.Info(string.Format("ignored unknown storage type {0}", type));
                return null;
            }
        }
    }

    /// <summary>
    /// Defines log4net loggers for this library.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Gets the root logger.
        /// </summary>
        public static ILog Root { get; } = LogManager.GetLogger(typeof(Logger));
    }
}
