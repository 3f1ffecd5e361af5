/*
 * Gives each instance its own Realm database, named by a fresh GUID in the "db" folder, so tests
 * don't share data. Dispose deletes that realm, then its ".lock" file beside it.
 */
using System;
using System.IO;
using Ralmetra.Mobile.Db.DataAccess;
using Realms;

namespace Ralmetra.Mobile.Tests.Utils {
    public class FakeRealmConfig : IRealmConfig {
        private const string LockFileExtension = ".lock";
        private readonly FakeInMemoryConfiguration _realmConfiguration;

        public FakeRealmConfig() {
            _realmConfiguration = new FakeInMemoryConfiguration($"{Guid.NewGuid()}");
        }

        public RealmConfigurationBase RealmConfiguration => _realmConfiguration;

        public void Dispose() {
            Realm.DeleteRealm(RealmConfiguration);
            // File.Delete does not throw when the lock file is already gone.
            File.Delete(RealmConfiguration.DatabasePath + LockFileExtension);
        }
    }
}
