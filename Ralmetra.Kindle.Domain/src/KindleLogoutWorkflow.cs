/*
 * Logs the user out of the Kindle feature under a private lock. It restores default settings and
 * sync dates, resets unlimited info and clears transfer records. It then purges all downloaded
 * content and covers and finally clears the publication records. Each step opens its own
 * repository through the realm factory.
 */
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using System;

namespace Ralmetra.Kindle.Domain
{
    public class KindleLogoutWorkflow : IKindleLogoutWorkflow
    {
        public KindleLogoutWorkflow(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindleContentPurgeWorkflow = container.Resolve<IKindleContentPurgeWorkflow>();
        }

        public void Logout()
        {
            lock (_logoutSync)
            {
                _kindleRealmFactory.UseRepository<IKindleSettingsRepository>(repository =>
                {
                    repository.KindleConfig.RestoreDefault();
                    repository.SyncDates.RestoreDefault();
                });

                _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository>(repository =>
                {
                    repository.Reset();
                });

                _kindleRealmFactory.UseRepository<IKindlePublicationTransferRepository>(repository =>
                {
                    repository.Clear();
                });

                // Must run before the publication repository is cleared, because the purge reads
                // the publication list to find which files and covers to delete. In the reverse
                // order the files would stay on disk with no records pointing at them.
                _kindleContentPurgeWorkflow.PurgeAllContent();

                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
                {
                    repository.Clear();
                });
            }
        }

        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindleContentPurgeWorkflow _kindleContentPurgeWorkflow;
        private readonly object _logoutSync = new object();
    }
}
