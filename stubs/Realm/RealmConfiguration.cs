// Stand-in for Realm .NET (Realms): realm configurations and the migration argument.
using System;
using System.IO;

namespace Realms
{
    public abstract class RealmConfigurationBase
    {
        protected RealmConfigurationBase(string path)
        {
            DatabasePath = Path.GetFullPath(path);
        }

        public string DatabasePath { get; protected set; }

        public ulong SchemaVersion { get; set; }

        /// <summary>A 64-byte key; when set, the database file is encrypted with it.</summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>The model classes the database holds; when null, every RealmObject class loaded.</summary>
        public Type[] Schema { get; set; }

        internal virtual bool IsInMemory => false;
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public delegate bool ShouldCompactDelegate(ulong totalBytes, ulong bytesUsed);

        private static RealmConfigurationBase _defaultConfiguration;

        public RealmConfiguration(string optionalPath = null)
            : base(optionalPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "default.realm"))
        {
        }

        public static RealmConfigurationBase DefaultConfiguration
        {
            get => _defaultConfiguration ??= new RealmConfiguration();
            set => _defaultConfiguration = value;
        }

        /// <summary>Runs when the file holds an older SchemaVersion, inside a write transaction.</summary>
        public MigrationCallbackDelegate MigrationCallback { get; set; }

        /// <summary>Asked on the first open whether to rewrite the file to its used size.</summary>
        public ShouldCompactDelegate ShouldCompactOnLaunch { get; set; }
    }

    /// <summary>Data kept in memory only, shared by every realm opened with the same identifier.</summary>
    public class InMemoryConfiguration : RealmConfigurationBase
    {
        public InMemoryConfiguration(string identifier)
            : base(Path.Combine(Path.GetTempPath(), identifier ?? throw new ArgumentNullException(nameof(identifier))))
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        internal override bool IsInMemory => true;
    }

    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm)
        {
            OldRealm = oldRealm;
            NewRealm = newRealm;
        }

        /// <summary>The data as the file held it, read through <see cref="Realm.DynamicApi"/>.</summary>
        public Realm OldRealm { get; }

        /// <summary>The data in the current model classes; changes here are kept.</summary>
        public Realm NewRealm { get; }
    }
}
