/*
 * Deletes downloaded Kindle publication content in three ways: for all publications, for a given
 * set of remote ids, or for publications outside the 120 most recently transferred. Each public
 * entry point takes the same private lock and reads records through a repository opened by the
 * realm factory. Each selected publication goes to the content service, which deletes its files
 * and marks it not downloaded; only the full purge also deletes cover files. The content service's
 * results are not inspected here, while cover deletion failures are logged and skipped.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Domain.Publications;
using Ralmetra.Mobile.IoC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Kindle.Domain
{
    public class KindleContentPurgeWorkflow : IKindleContentPurgeWorkflow
    {
        public KindleContentPurgeWorkflow(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindlePublicationContentService = container.Resolve<IKindlePublicationContentService>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindlePublicationFileService = container.Resolve<IKindlePublicationFileService>();
        }

        /// <summary>
        /// Publication records stay in the repository and only their content and covers are
        /// removed, which is why the logout workflow clears that repository afterwards.
        /// </summary>
        public void PurgeAllContent()
        {
            this.LogDebug(nameof(PurgeAllContent));

            lock (_purgeSync)
            {
                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
                {
                    // ToList takes one snapshot so both removal passes walk the same publications.
                    var allPublications = repository.GetAllPublications().ToList();

                    RemovePublicationContentForAllDevices(allPublications);
                    RemovePublicationCovers(allPublications);
                });
            }
        }

        /// <summary>
        /// Ids with no matching publication are ignored, and an empty collection removes nothing;
        /// covers are kept in this path.
        /// </summary>
        public void PurgeContentByRemoteId(IReadOnlyCollection<long> publicationRemoteIds)
        {
            if (publicationRemoteIds is null)
            {
                throw new ArgumentNullException(nameof(publicationRemoteIds));
            }

            this.LogDebug($"{nameof(PurgeContentByRemoteId)} {nameof(publicationRemoteIds)}=[{string.Join(",", publicationRemoteIds)}]");

            lock (_purgeSync)
            {
                _kindleRealmFactory.UseRepository<IKindlePublicationRepository>(repository =>
                {
                    // All publications are loaded first and then filtered in memory against the
                    // given ids.
                    var contentToRemove = repository.GetAllPublications()
                                    .ToList()
                                    .Where(publication => publicationRemoteIds.Contains(publication.RemoteId))
                                    .ToList();


                    RemovePublicationContentForAllDevices(contentToRemove);
                });
            }
        }

        /// <summary>
        /// Transfers are sorted newest first by last transfer date and the first 120 are kept. For
        /// example, with 150 transfers the 30 oldest remote ids are purged, while 120 or fewer
        /// purge nothing.
        /// </summary>
        public void PurgeUnusedContent()
        {
            this.LogDebug(nameof(PurgeUnusedContent));

            lock (_purgeSync)
            {
                _kindleRealmFactory.UseRepository<IKindlePublicationTransferRepository>(repository =>
                {
                    var unusedRemoteIds = repository.GetAllTransfers().ToList()
                                        .OrderByDescending(x => x.LastTransferDate)
                                        .Skip(120)
                                        .Select(x => x.RemoteId)
                                        .ToList();

                    // Called while holding _purgeSync inside the transfer repository callback;
                    // taking the same lock again succeeds because C# monitors are reentrant on the
                    // same thread.
                    PurgeContentByRemoteId(unusedRemoteIds);
                });
            }
        }

        private void RemovePublicationContentForAllDevices(IReadOnlyCollection<IKindlePublication> publications)
        {
            // The lazy projection serves only the log line and is enumerated by string.Join.
            var removedRemoteIds = publications.Select(x => x.RemoteId);
            this.LogDebug($"{nameof(RemovePublicationContentForAllDevices)} publicationRemoteIds=[{string.Join(",", removedRemoteIds)}]");

            foreach (var publication in publications)
            {
                _kindlePublicationContentService.DeletePublicationContentForAllDevices(publication);
            }
        }

        private void RemovePublicationCovers(IReadOnlyCollection<IKindlePublication> publications)
        {
            var removedRemoteIds = publications.Select(x => x.RemoteId);
            this.LogDebug($"{nameof(RemovePublicationCovers)} publicationRemoteIds=[{string.Join(",", removedRemoteIds)}]");

            foreach (var publication in publications)
            {
                // A failed cover deletion is logged and the loop goes on with the remaining
                // publications.
                _kindlePublicationFileService.DeleteCoverFile(publication)
                    .MatchNone(e =>
                    {
                        this.LogDebug($"{nameof(RemovePublicationCovers)} exception: {e}");
                    });
            }
        }

        private readonly IKindlePublicationContentService _kindlePublicationContentService;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindlePublicationFileService _kindlePublicationFileService;
        /// <summary>
        /// Shared by all three public purges so no two of them run at once on different threads.
        /// </summary>
        private readonly object _purgeSync = new object();
    }
}
