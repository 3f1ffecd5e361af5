using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Globalization;
using log4net;
using Daltevan.Storage;

namespace Daltevan.Storage.Configuration
{
    /// <summary>
    /// Provides utilities to configure storages.
    /// </summary>
    /// <remarks>
    /// <para>Do not share configurations between storages: the configuration dictionary is *destroyed* and
    /// keys are removed once they are consumed.</para>
    /// </remarks>
    public static class StorageConfiguration
    {
        /// <summary>
        /// Defines the default configuration key prefix, which is 'daltevan.storage.'.
        /// </summary>
        public const string DefaultKeyPrefix = "daltevan.storage.";

        /// <summary>
        /// Holds a storage name together with every full key grouped under that name. The key count
        /// is used to spot configuration entries that do not fit the expected shape.
        /// </summary>
        private class StorageData
        {
            public string Name;
            public string[] ConfigKeys;
        }

        /// <summary>
        /// Defines known configurable storage types.
        /// </summary>
        public enum StorageType
        {
            /// <summary>
            /// An in-memory storage.
            /// </summary>
            Mem,

            /// <summary>
            /// A file-system storage.
            /// </summary>
            FS,

            /// <summary>
            /// An Azure storage.
            /// </summary>
            Blob,

            /// <summary>
            /// An Amazon storage.
            /// </summary>
            S3,            
        }

        /// <summary>
        /// Reserved sub-keys. They are looked up after the storage prefix has been stripped, so
        /// "daltevan.storage.main.type" is read as "type".
        /// </summary>
        private const string TypeKey = "type";
        private const string BaseKey = "base";

        private static readonly ILog log = Logger.Root;

        // returns the storage type from a configuration
        private static string GetType(IDictionary<string, string> config)
        {
            // The type entry is removed from the storage's own sub-dictionary, not from the
            // caller's data, so the creator never receives it.
            string type;
            if (config.TryGetValue(TypeKey, out type)) // extract type from config, do not alter original config
                config.Remove(TypeKey); // destroy type kvp

            return type;
        }

        // returns the storage base from a configuration
        private static string GetBase(IDictionary<string, string> config)
        {
            // The base entry is also removed, so the creator only receives the remaining settings.
            string basePath;
            if (config.TryGetValue(BaseKey, out basePath)) // extract base from config, do not alter original config
            {
                config.Remove(BaseKey); // destroy base kvp
                return basePath;
            }

            // A missing base yields an empty string rather than null.
            return string.Empty;
        }

        /// <summary>
        /// Loads storages from the application configuration.
        /// </summary>
        /// <param name="prefix">An optional prefix to look for storage settings, eg 'daltevan.storage.'.</param>
        /// <remarks>
        /// <para>The application configuration provides values defined in the <c>&lt;appSettings&gt;</c> section.</para>
        /// <para>Any key containing the <paramref name="prefix"/> is processed. Other keys are ignored.
        /// If the <paramref name="prefix"/> is not specified, <see cref="DefaultKeyPrefix"/> is used.</para>
        /// </remarks>
        public static void LoadAppConfig(string prefix = DefaultKeyPrefix)
        {
            if (prefix == null) throw new ArgumentNullException("prefix");

            // The default creator is Loader.Configure, which resolves the type through the
            // registered creators.
            Apply(Loader.Configure, prefix);
        }

        /// <summary>
        /// Loads storages from a configuration.
        /// </summary>
        /// <param name="config">The configuration data.</param>
        /// <param name="prefix">An optional prefix to look for storage settings, eg 'daltevan.storage.'.</param>
        /// <remarks>
        /// <para>Any key containing the <paramref name="prefix"/> is processed. Other keys are ignored.
        /// If the <paramref name="prefix"/> is not specified, <see cref="DefaultKeyPrefix"/> is used.</para>
        /// </remarks>
        public static void LoadConfig(IDictionary<string, string> config, string prefix = DefaultKeyPrefix)
        {
            if (prefix == null) throw new ArgumentNullException("prefix");

            Apply(config, Loader.Configure, prefix);
        }

        /// <summary>
        /// Loads storages from the application configuration, using a specific storage configuration creator.
        /// </summary>
        /// <param name="storageCreator">A custom storage creator.</param>
        /// <param name="prefix">An optional prefix to look for storage settings, eg 'daltevan.storage.'.</param>
        /// <remarks>
        /// <para>The <paramref name="storageCreator"/> function accepts a storage type name, a storage name,
        /// a base path, and a storage configuration, and is supposed to return a configured storage.</para>
        /// <para>Any key containing the <paramref name="prefix"/> is processed. Other keys are ignored.
        /// If the <paramref name="prefix"/> is not specified, <see cref="DefaultKeyPrefix"/> is used.</para>
        /// </remarks>
        public static void Apply(Func<string, string, string, IDictionary<string, string>, StorageMeta> storageCreator, string prefix = DefaultKeyPrefix)
        {
            if (prefix == null) throw new ArgumentNullException("prefix");
            if (storageCreator == null) throw new ArgumentNullException("storageCreator");

            // get candidate keys
            var keys = ConfigurationManager.AppSettings.AllKeys
                .Where(k => k.StartsWith(prefix, true, CultureInfo.InvariantCulture))
                .ToArray();

            // Only keys matching the prefix are copied. Later stages remove keys, and they work on
            // this copy rather than on the application settings.
            var config = new Dictionary<string, string>(keys.Length);
            foreach (var key in keys)
                config.Add(key, ConfigurationManager.AppSettings[key]);

            ApplyInner(config, storageCreator, prefix);
        }

        /// <summary>
        /// Loads storages from a configuration, using a specific storage configuration creator.
        /// </summary>
        /// <param name="config">The configuration data.</param>
        /// <param name="storageCreator">A custom storage creator.</param>
        /// <param name="prefix">An optional prefix to look for storage settings, eg 'daltevan.storage.'.</param>
        /// <remarks>
        /// <para>The <paramref name="storageCreator"/> function accepts a storage type name, a storage name,
        /// a base path, and a storage configuration, and is supposed to return a configured storage.</para>
        /// <para>Any key containing the <paramref name="prefix"/> is processed. Other keys are ignored.
        /// If the <paramref name="prefix"/> is not specified, <see cref="DefaultKeyPrefix"/> is used.</para>
        /// </remarks>
        public static void Apply(IDictionary<string, string> config, Func<string, string, string, IDictionary<string, string>, StorageMeta> storageCreator, string prefix = DefaultKeyPrefix)
        {
            if (config == null) throw new ArgumentNullException("config");
            if (storageCreator == null) throw new ArgumentNullException("storageCreator");
            if (prefix == null) throw new ArgumentNullException("prefix");

            // get candidate keys
            var keys = config.Keys
                .Where(k => k.StartsWith(prefix, true, CultureInfo.InvariantCulture))
                .ToArray();

            // The copy keeps the caller's dictionary untouched, even though sub-configurations
            // have their keys removed during setup.
            var config2 = new Dictionary<string, string>(keys.Length);
            foreach (var key in keys)
                config2.Add(key, config[key]);

            ApplyInner(config2, storageCreator, prefix);
        }

        // applies inner
        // config contains sub-configurations and would remain polluted by them...
        private static void ApplyInner(IDictionary<string, string> config, Func<string, string, string, IDictionary<string, string>, StorageMeta> storageCreator, string prefix)
        {
            // This count covers every key that matched the prefix, including keys that later turn
            // out to have no storage name.
            log.Debug($"found {config.Count} storage config entries");

            // group by storage name
            var storages = config.Keys
                .Select(k =>
                    {
                        // The storage name is the text between the prefix and the next dot. With
                        // prefix "daltevan.storage." (16 characters), the key
                        // "daltevan.storage.main.type" has its next dot at index 20, so the name is
                        // "main".
                        var i = k.IndexOf('.', prefix.Length);
                        string name = null;
                        // A key with no dot after the prefix, or whose only such dot is its last
                        // character (for example "daltevan.storage.main."), gets no name and is
                        // dropped.
                        if (i != -1 && i < k.Length - 1)
                        {
                            name = k.Substring(prefix.Length, i - prefix.Length);
                        }
                        return new { K = k, StorageName = name };
                    })
                .Where(x => !string.IsNullOrEmpty(x.StorageName))
                .GroupBy(x => x.StorageName)
                .ToList();

            log.Debug($"found {storages.Count} storage config groups");

            // for each storage, setup the storage
            foreach (var storage in storages)
            {
                // collect storage information and keys
                var storageData = new StorageData
                {
                    Name = storage.Key,
                    ConfigKeys = storage.Select(d => d.K).ToArray()
                };

                // create a sub-configuration containing only those keys for this storage
                var storagePrefix = $"{prefix}{storageData.Name}.";
                // Keys are matched against the storage prefix ignoring case, but grouping is
                // case-sensitive. Groups "Main" and "main" would therefore each collect the keys
                // of both; only a group's own keys lose the prefix.
                var storageConfig = config
                    .Where(kvp => kvp.Key.StartsWith(storagePrefix, true, CultureInfo.InvariantCulture))
                    .GroupBy(kvp => storageData.ConfigKeys.Contains(kvp.Key) ? kvp.Key.Substring(storagePrefix.Length) : kvp.Key)
                    .ToDictionary(g => g.Key, g => g.First().Value);

                // A count different from the group size signals that the keys matched here do not
                // line up with the group, such as names that differ only in casing.
                if (storageConfig.Count != storageData.ConfigKeys.Length)
                    log.Warn($"possibly misconfigured storage {storageData.Name}");

                SetupStorage(storageConfig, storageData, storageCreator);
            }
        }

        // sets up a storage
        private static void SetupStorage(IDictionary<string, string> config, StorageData data, Func<string, string, string, IDictionary<string, string>, StorageMeta> storageCreator)
        {
            // A storage without a type entry is skipped with a warning rather than failing the
            // whole load.
            var type = GetType(config);
            if (type == null)
            {
                log.Warn($"unable to determine type for storage named {data.Name}");
                return;
            }

            var basePath = GetBase(config);
            try
            {
                log.Debug($"setting up storage {data.Name} in {basePath} [{type}]");

                // The creator receives the sub-configuration with the type and base entries
                // already removed.
                var storageMeta = storageCreator(type, data.Name, basePath, config);
                // A null result is not an error. It happens, for example, when Loader ignores
                // unknown types.
                if (storageMeta == null)
                {
                    log.Info($"storage creator returned null for {data.Name} [{type}]");
                }
                else
                {
                    StorageMeta.Register(storageMeta);
                }
            }
            catch (Exception e)
            {
                log.Error($"failed to setup storage {data.Name}", e);
                // The exception is rethrown after logging, so one failing storage stops the rest
                // of the load. Storages already registered stay registered.
                throw;
            }
        }
    }
}
