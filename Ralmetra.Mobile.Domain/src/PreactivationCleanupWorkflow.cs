/*
 * Removes publications flagged as remote from local storage, under a lock. One repository scope
 * lists all remote publications, logs and reports them if any exist, and deletes each one's
 * content. A second scope then clears the remote records. The records are cleared only after the
 * content is deleted, because the deletion works from the listed publication objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain
{
    public class PreactivationCleanupWorkflow : IPreactivationCleanupWorkflow
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IPublicationContentService _contentService;
        private readonly object _sync = new();

        public PreactivationCleanupWorkflow(IContainer container)
        {
            // Fails fast on a null container instead of at the first Resolve call.
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
            _contentService = container.Resolve<IPublicationContentService>();
        }

        public void Execute()
        {
            lock (_sync)
            {
                _realmFactory.UseRepository(
                    (IPublicationRepository repository) =>
                    {
                        // Materialized once, so reporting and deleting work from the same snapshot
                        // instead of querying the repository twice.
                        List<IPublication> publications = repository.GetAllRemotePublications().ToList();
                        ReportRemotePublications(publications);
                        foreach (IPublication publication in publications)
                            _contentService.Delete(publication);
                });

                // A separate repository scope for the write side. It runs after every content
                // delete above has been attempted.
                _realmFactory.UseRepository((IPublicationWriteRepository writeRepository) => { writeRepository.ClearRemote(); });
            }
        }

        private void ReportRemotePublications(IReadOnlyCollection<IPublication> publications)
        {
            // An empty list returns early, so nothing is logged or reported when there are no
            // remote publications.
            if (!publications.Any())
                return;
            var remotePublicationsRemoteIds = publications.Select(x => x.RemoteId);
            this.LogDebug($"{nameof(ReportRemotePublications)} found remote publications: [{string.Join(",", remotePublicationsRemoteIds)}]");
            // The exception is created only to carry the report and is never thrown. The IDs
            // appear only in the debug log line above.
            this.LogReport(new RemotePublicationFoundException(), nameof(ReportRemotePublications));
        }
    }
}
