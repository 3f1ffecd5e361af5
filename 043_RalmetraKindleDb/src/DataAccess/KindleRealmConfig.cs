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

        public KindleRealmConfig()
        {
            RealmConfiguration = new RealmConfiguration(IoCContainer.Instance.Resolve<IKindleDatabasePathProvider>().ProvideDbPath())
            {
                SchemaVersion = SchemaVersion,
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
