using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Kindle.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess
{
    /// <summary>
    /// The Kindle realm file (ralmetra-kindle.realm) at the path the platform gives, holding the six Kindle models.
    /// </summary>
    public class KindleRealmConfig : IKindleRealmConfig
    {
        private const ulong SchemaVersion = 1;
        private static byte[] _key;

        /// <summary>
        /// Takes the database key before the configuration is created (app start-up gives both realms the same key).
        /// </summary>
        public static void InitRealm(byte[] key)
        {
            _key = key;
        }

        public KindleRealmConfig()
        {
            RealmConfiguration = new RealmConfiguration(IoCContainer.Instance.Resolve<IKindleDatabasePathProvider>().ProvideDbPath())
            {
                SchemaVersion = SchemaVersion,
                EncryptionKey = _key,
                Schema = new[]
                {
                    typeof(KindleConfig),
                    typeof(KindleSyncDates),
                    typeof(KindleUnlimitedInfo),
                    typeof(KindlePublication),
                    typeof(KindlePublicationContent),
                    typeof(KindlePublicationTransfer)
                }
            };
        }

        public RealmConfigurationBase RealmConfiguration { get; }
    }
}
